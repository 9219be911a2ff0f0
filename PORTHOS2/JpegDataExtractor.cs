namespace PORTHOS2
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Extracts the user data that a camera JPEG carries in its APPn segments.
    /// An APPn segment of the user data is: FF En len16, the magic "VB" and 2 bytes (MAGIC_NUMBER_LENGTH),
    /// a tag and length (IMAGE_TAG_AND_LENGTH), then the data. The data of all such segments of one marker,
    /// in the file's order, make the user data block.
    /// </summary>
    public class JpegDataExtractor
    {
        /// <summary>
        /// Get the user data of a JPEG file
        /// </summary>
        /// <param name="jpegData">JPEG file bytes array</param>
        /// <param name="markerNum">user data block marker (JPEG_SEGMENT_APP_MIN to JPEG_SEGMENT_APP_MAX, e.g. VOP_APPN_SEGMENT_MARKER)</param>
        /// <returns>The joined data, or null when the file is no JPEG or holds no such data</returns>
        public byte[] ExtractJpegData(byte[] jpegData, UInt32 markerNum)
        {
            // Null input or input shorter than four bytes returns null rather than throwing.
            if (jpegData == null || jpegData.Length < 4
                || jpegData[0] != PORTHOS2_Constants.JPEG_SEGMENT_MARKER || jpegData[1] != PORTHOS2_Constants.JPEG_SEGMENT_START)
            {
                return null;
            }

            List<byte> data = new List<byte>();
            int p = 2;
            // The walk stops at the first byte that is not a marker, at VOP_DATA_START_MARKER, or
            // when fewer than four bytes remain. Segments after that point are never read.
            while (p + 4 <= jpegData.Length && jpegData[p] == PORTHOS2_Constants.JPEG_SEGMENT_MARKER
                && jpegData[p + 1] != PORTHOS2_Constants.VOP_DATA_START_MARKER)
            {
                uint marker = jpegData[p + 1];
                // The big-endian length includes its own two bytes but not the marker. For
                // example, a length of 0x0010 at p = 2 gives segmentEnd = 20.
                int segmentLength = (jpegData[p + 2] << 8) | jpegData[p + 3];
                int dataStart = p + 4 + PORTHOS2_Constants.MAGIC_NUMBER_LENGTH + PORTHOS2_Constants.IMAGE_TAG_AND_LENGTH;
                int segmentEnd = p + 2 + segmentLength;
                // One truncated segment discards the whole result, even if earlier segments
                // matched.
                if (segmentEnd > jpegData.Length)
                {
                    return null;
                }

                if (marker == markerNum && marker >= PORTHOS2_Constants.JPEG_SEGMENT_APP_MIN && marker <= PORTHOS2_Constants.JPEG_SEGMENT_APP_MAX
                    && dataStart <= segmentEnd
                    && jpegData[p + 4] == PORTHOS2_Constants.VOP_APPN_MAGIC_NUM_1 && jpegData[p + 5] == PORTHOS2_Constants.VOP_APPN_MAGIC_NUM_2)
                {
                    // Matching segments are appended in file order, and each segment's header
                    // bytes are left out.
                    for (int i = dataStart; i < segmentEnd; i++)
                    {
                        data.Add(jpegData[i]);
                    }
                }

                // This advances by at least two bytes even when the length is zero, so the walk
                // always ends.
                p = segmentEnd;
            }

            // When nothing matched, the result is null, never an empty array.
            return data.Count == 0 ? null : data.ToArray();
        }
    }
}
