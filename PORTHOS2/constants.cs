/*
 * Shared values for the decoders and the polygon wrapper: mask cell values and fill selectors,
 * size and count limits, marker and section type bytes, and fixed field widths.
 */
namespace PORTHOS2
{
    public class PORTHOS2_Constants
    {
        //FOP_DetectMask_Object
        public const int VOP_ELEMENT_FOREGROUND = -1;
        public const int VOP_ELEMENT_BACKGROUND = -2;
        /// <summary>
        /// Rule bitmasks use bits 0 to 15, and option info holds one record per rule.
        /// </summary>
        public const int VOP_NUMBER_OF_RULES = 16;
        public const uint VOP_FLOODFILL_TYPE_4_WAY_BINARY = 0x1;
        /// <summary>
        /// GetBlockInfo selectors; the values equal FOP_Decoder's private mask states, and a raw
        /// cell holds -1 or -2 like the element values above.
        /// </summary>
        public const int VOP_MASK_TYPE_RAW = -1;
        public const int VOP_MASK_TYPE_OBJECT = 0;
        public const int VOP_MASK_TYPE_RULE = 1;
        public const int FOP_ENCODED_BITMAPSIZE_WIDTH_MIN = 0;
        public const int FOP_ENCODED_BITMAPSIZE_HEIGHT_MIN = 0;
        /// <summary>
        /// 60 × 34 = 2040 cells, which equals the 255 bytes of bits in a 256-byte bitmap section
        /// after its encoding byte.
        /// </summary>
        public const int FOP_ENCODED_BITMAPSIZE_WIDTH_MAX = 60;
        public const int FOP_ENCODED_BITMAPSIZE_HEIGHT_MAX = 34;
        public const int FOP_DETECTED_NUMBER_OF_OBJECTS_MIN = 0;
        public const int FOP_DETECTED_NUMBER_OF_OBJECTS_MAX = 65535;
        public const int FOP_ENCODED_NUMBER_OF_OBJECTS_MIN = 0;
        public const int FOP_ENCODED_NUMBER_OF_OBJECTS_MAX = 255;
        public const int FOP_ENCODED_NUMBER_OF_GETOBJECTS_MIN = 0;
        public const int FOP_ENCODED_NUMBER_OF_GETOBJECTS_MAX = 127;
        /// <summary>
        /// Initial capacity of the track ID list and map; a capacity does not cap how many entries
        /// they take.
        /// </summary>
        public const int ENCODED_NUMBER_OF_TRACKS_MAX = 32;

        //FOP_Decoder JPEG
        public const uint JPEG_SEGMENT_MARKER = 0xFF;
        public const uint JPEG_SEGMENT_START = 0xD8;
        public const uint JPEG_SEGMENT_APP_MIN = 0xE0;
        public const uint JPEG_SEGMENT_APP_MAX = 0xEF;

        public const uint VOP_APPN_MAGIC_NUM_1 = 0x56;
        public const uint VOP_APPN_MAGIC_NUM_2 = 0x42;
        public const int MAGIC_NUMBER_LENGTH = 0x04;
        public const int IMAGE_TAG_AND_LENGTH = 0x04;
        /// <summary>
        /// Upper bound on tag and length pairs in an object record layout list.
        /// </summary>
        public const uint OBJECT_GETRECORDSIZELOOP_MAX = 0xFF;

        //FOP_Decoder_JPEG
        public const uint VOP_APPN_SEGMENT_MARKER = 0xE8;
        public const uint VOP_DATA_START_MARKER = 0xDA;
        public const uint VOP_DATA_END_MARKER = 0x00;
        public const uint VOP_APPN_SEGMENT_MAGIC_NUM = 0x50;
        /// <summary>
        /// Same byte as the segment marker, so a 0x50 tag inside frame metadata is handled as its
        /// own case.
        /// </summary>
        public const uint VOP_APPN_SEGMENT_MAGIC_NUM_END = 0x50;

        // FOP_Decoder_Parser
        public const uint JPEG_FRAMEDATA_START = 0x01;
        public const uint JPEG_BITMAP_START = 0x2;
        public const uint JPEG_OBJECTDATA_START = 0x3;

        // FOP_TrackDecoder
        public const uint VOP_TRACKDATA_MARKER = 0x51;
        public const uint TRACKLIST_START = 0x01;
        public const uint TRACKMETADATA_START = 0x03;
        public const int TRACK_SIZE_WIDTH_MAX = 480;
        public const int TRACK_SIZE_HEIGHT_MAX = 270;

        //FOP_OptionInfoDecoder
        public const uint VOP_OPTINFO_MARKER = 0x58;
        public const uint RULEINFO_START = 0x04;
        public const uint RULEINFO_RULENO_TAG = 0x40;
        public const int RULEINFO_COUNT_LENGTH = 0x04;
        public const int RULEINFO_COUNT_TIME_LENGTH = 0x04;
        public const int RULEINFO_COUNT_STOPTIME_LENGTH = 0x04;
        public const int RULEINFO_CROWD_LENGTH = 0x04;

        // FOP_Common
        public const uint VOP_FOREGROUND_ENCODING_BITMAP = 0;
        /// <summary>
        /// Exact payload size that a bitmap segment must declare.
        /// </summary>
        public const uint BITMAPSECTION_LENGTH = 256;
    }
}
