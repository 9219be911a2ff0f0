/*
 * Decodes three kinds of binary metadata held in a byte array: detection data with a per-cell mask
 * and object records, per-rule counter info, and tracking records. Each decoder's Set method
 * checks a two-byte opening marker. Its section walker then reads marker, type and 16-bit length
 * headers until an end type and passes each payload to a parser that fills fields; it returns 0 on
 * success or 1 and reports where the counted bytes end. FOP_Decoder keeps one int mask that starts
 * as set/clear bits and is rewritten in place by flood fills to object indexes or rule numbers; a
 * state field skips a fill that was the last to run. Frame metadata has to come before the bitmap,
 * and the track list before track records, because the later parsers use the size, count and ID
 * table stored by the earlier ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PORTHOS2;

/*
 * This file is for translation of metadata to mask
*/
public class FOP_Decoder
{
    //---------------------------------------------------------
    //   Private parameters
    //---------------------------------------------------------

    const int VOP_MASK_STATE_NOTINITIALIZED = -2;
    /// <summary>
    /// With the -2 above, the negative states double as mask cell values for set (-1) and clear
    /// (-2) bitmap bits, matching VOP_ELEMENT_FOREGROUND and VOP_ELEMENT_BACKGROUND; 0 and 1 record
    /// which fill last ran and match VOP_MASK_TYPE_OBJECT and VOP_MASK_TYPE_RULE.
    /// </summary>
    const int VOP_MASK_STATE_RAW = -1;
    const int VOP_MASK_STATE_OBJECTID = 0;
    const int VOP_MASK_STATE_RULEID = 1;

    /// <summary>
    /// True only after ParseSegment has reached the end marker with every segment accepted; each
    /// SetFopData call clears it first.
    /// </summary>
    bool m_IsValid;

    uint m_MajorVersion;
    uint m_MinorVersion;
    uint m_FrameNumber;

    uint m_Width;
    uint m_Height;

    /// <summary>
    /// Object count as stated in frame tag 3; it need not equal the number of records held in
    /// m_Objects.
    /// </summary>
    uint m_NumObjects;
    uint m_FloodFillType;

    /// <summary>
    /// Rule bitmasks from frame tags 5 and 6, bit n standing for rule n.
    /// </summary>
    uint m_ActiveRules;
    uint m_TriggeredRules;

    /// <summary>
    /// Null until a frame tag 7 has been parsed, so the client-data getters need one first.
    /// </summary>
    List<uint> m_ClientData;

    /// <summary>
    /// Null until an object segment is parsed; the fill methods and object getters enumerate or
    /// index it and need it set.
    /// </summary>
    List<FOP_ObjectData> m_Objects;

    /// <summary>
    /// Row-major grid of m_Width by m_Height cells, cell (x, y) at y * m_Width + x; only a bitmap
    /// segment with encoding 0 replaces it.
    /// </summary>
    int[] m_Mask;
    /// <summary>
    /// Bytes counted from the opening marker onward, used by SetFopData to report where the block
    /// ends.
    /// </summary>
    uint m_JpegLengthAll;
    /// <summary>
    /// Which fill last rewrote m_Mask; ParseMask resets it to raw so the next fill request runs
    /// again.
    /// </summary>
    int m_maskState;

    public FOP_Decoder()
    {
        m_Mask = null;
        m_IsValid = false;
        m_maskState = VOP_MASK_STATE_NOTINITIALIZED;
    }

    /// <summary>
    /// Decodes the block at startIndex and returns 0 when it parsed fully or 1 otherwise. The out
    /// value is an end index, not a size: startIndex plus the bytes counted, including any read
    /// before a failure. A block holding one 10-byte frame segment and the end marker counts 2 + 2
    /// + 14 + 2 = 20 bytes, so startIndex 100 yields 120.
    /// </summary>
    public uint SetFopData(ref byte[] jpegData, int startIndex, out int length)
    {
        uint retVal = 0;
        length = startIndex;

        m_JpegLengthAll = 0;

        m_IsValid = false;

        int i = startIndex;

        // The block must open with the 0x50 segment byte followed by the start marker; otherwise
        // nothing is counted and the end index equals startIndex.
        if (jpegData[i++] == PORTHOS2_Constants.VOP_APPN_SEGMENT_MAGIC_NUM &&
            jpegData[i++] == PORTHOS2_Constants.VOP_DATA_START_MARKER)
        {
            m_JpegLengthAll += 2u;
            ParseSegment(ref jpegData, i);
            if (m_IsValid == true)
            {
                retVal = 0;
            }
            else
            {
                retVal = 1;
            }
        }
        else
        {
            m_IsValid = false;
            retVal = 1;
        }

        length = startIndex + (int)m_JpegLengthAll;

        return retVal;
    }

    /// <summary>
    /// Reads the two version bytes, then loops over segments, each introduced by a 0x50 byte and a
    /// type byte; type 0 ends the walk successfully. A missing 0x50, a type outside 1 to 3, or a
    /// parser returning false leaves m_IsValid false.
    /// </summary>
    void ParseSegment(ref byte[] jpegData, int start)
    {
        //Set parser start pointer
        int p = start;

        m_MajorVersion = jpegData[p++];
        m_MinorVersion = jpegData[p++];
        m_JpegLengthAll += 2u;

        while (true)
        {
            //APP Marker
            if (jpegData[p++] != PORTHOS2_Constants.VOP_APPN_SEGMENT_MAGIC_NUM)
            {
                //APP Marker isn't set
                return;
            }

            m_JpegLengthAll++;

            int segmentType = jpegData[p++];

            m_JpegLengthAll++;

            if (segmentType == (int)PORTHOS2_Constants.VOP_DATA_END_MARKER)
            {
                //End process
                break;
            }

            // Two-byte big-endian payload length that excludes the four header bytes; 0x01,0x04
            // means a 260-byte payload.
            int segmentLength;

            //Calculation of data length
            segmentLength = jpegData[p++] << 8;
            segmentLength |= jpegData[p++];

            m_JpegLengthAll += 2u;
            m_JpegLengthAll += (uint)segmentLength;

            switch (segmentType)
            {
                case (int)PORTHOS2_Constants.JPEG_FRAMEDATA_START:
                    if (!ParseFrameMetadata(ref jpegData, p, segmentLength))
                    {
                        return;
                    }
                    break;
                case (int)PORTHOS2_Constants.JPEG_BITMAP_START:
                    // A bitmap segment must be exactly 256 bytes: one encoding byte plus 255 bytes
                    // of bits, 2040 cells, which is 60 by 34.
                    if (segmentLength != PORTHOS2_Constants.BITMAPSECTION_LENGTH)
                    {
                        return;
                    }
                    if (!ParseMask(jpegData, p, segmentLength))
                    {
                        return;
                    }
                    break;
                case (int)PORTHOS2_Constants.JPEG_OBJECTDATA_START:
                    if (!ParseObjectMetadata(jpegData, p, segmentLength))
                    {
                        return;
                    }
                    break;
                default:
                    return;
            }

            // The walk moves by the stated length, not by what the parser consumed, so each
            // payload is framed by its header alone.
            p += segmentLength;
        }

        m_IsValid = true;
    }

    /// <summary>
    /// Reads tag, one-byte length and value triples until length bytes are consumed. For tags 1 to
    /// 6 the byte right after the value must be the next tag number, so those tags have to appear
    /// in the order 1, 2, 3, 4, 5, 6 with nothing between them.
    /// </summary>
    bool ParseFrameMetadata(ref byte[] jpegData, int start, int length)
    {
        //Set parser start pointer
        int p = start;

        while (p - start < length)
        {
            int Count, CoordLength;
            byte tagNum = jpegData[p++];
            byte tagLength = jpegData[p++];

            switch (tagNum)
            {
                case 1: //Get Frame Number
                    m_FrameNumber = FOP_Util.ReadBigEndian(jpegData, p, tagLength);
                    //Endpoint check
                    if (2 != jpegData[p + tagLength])
                    {
                        return false;
                    }
                    break;
                case 2: //Get Mask Dimension
                    // Width and height share the value equally: a 4-byte value gives a 2-byte
                    // width followed by a 2-byte height.
                    Count = tagLength >> 1; //Half value
                    m_Width = FOP_Util.ReadBigEndian(jpegData, p, Count);
                    m_Height = FOP_Util.ReadBigEndian(jpegData, p + Count, Count);
                    //Endpoint check
                    if (3 != jpegData[p + tagLength])
                    {
                        return false;
                    }
                    break;
                case 3: //Get number of object that result of detection process
                    m_NumObjects = FOP_Util.ReadBigEndian(jpegData, p, tagLength);
                    //Endpoint check
                    if (4 != jpegData[p + tagLength])
                    {
                        return false;
                    }
                    break;
                case 4: //Get FloodFill Used Method
                    m_FloodFillType = FOP_Util.ReadBigEndian(jpegData, p, tagLength);
                    //Endpoint check
                    if (5 != jpegData[p + tagLength])
                    {
                        return false;
                    }
                    break;
                case 5: //Get Active Rule mask
                    m_ActiveRules = FOP_Util.ReadBigEndian(jpegData, p, tagLength);
                    //Endpoint check
                    if (6 != jpegData[p + tagLength])
                    {
                        return false;
                    }
                    break;
                case 6: //Get Triggered Rule mask (Subset of Active Rule)
                    m_TriggeredRules = FOP_Util.ReadBigEndian(jpegData, p, tagLength);
                    //Endpoint check
                    if (7 != jpegData[p + tagLength])
                    {
                        return false;
                    }
                    break;
                case 7: //Get user specified clent data
                    // Accepted when the byte after the value is 0x50 or the byte two past it is
                    // 0x02; it fails only when neither holds.
                    if ((PORTHOS2_Constants.VOP_APPN_SEGMENT_MAGIC_NUM_END != jpegData[p + tagLength]) &&
                        (0x02 != jpegData[p + tagLength + 2]))
                    {
                        return false;
                    }
                    CoordLength = 2;
                    // Client data is a run of 2-byte big-endian values; a 6-byte tag gives three
                    // entries, and an odd last byte is not read. Each tag 7 replaces the previous
                    // list.
                    m_ClientData = new List<uint>(tagLength >> 1);
                    for (var i = 0; i < (tagLength >> 1); i++)
                    {
                        m_ClientData.Add(FOP_Util.ReadBigEndian(jpegData, p + CoordLength * i, CoordLength));
                    }
                    break;
                // A 0x50 tag is stepped over by its length, unless the value's second byte is
                // 0x02, which fails the segment.
                case (int)PORTHOS2_Constants.VOP_APPN_SEGMENT_MAGIC_NUM_END:
                    if (0x02 == jpegData[p + 1])
                    {
                        return false;
                    }
                    break;
                // Any tag other than 1 to 7 or 0x50 fails the segment.
                default:
                    return false;
            }
            p += tagLength;
        }
        return true;
    }

    /// <summary>
    /// Builds the cell grid from a bitmap payload whose first byte names the encoding; only
    /// encoding 0 is decoded. Whenever true is returned the mask state becomes raw, so later fill
    /// requests recolour the new cells.
    /// </summary>
    bool ParseMask(byte[] jpegData, int start, int length)
    {
        //Set parser start pointer
        int p = start;

        byte encType = jpegData[p++];
        //Code 0 means an encoding with raw pixel data
        if (encType == PORTHOS2_Constants.VOP_FOREGROUND_ENCODING_BITMAP)
        {
            //Data size check
            if ((length - 1) << 3 != (m_Width * m_Height))
            {
                return false;
            }
            //In case memory is allocated, release memory.
            if (m_Mask != null)
            {
                m_Mask = null;
            }
            m_Mask = new int[m_Width * m_Height];
            if (m_Mask == null)
            {
                return false;
            }
            uint i = 0, j = 0;
            while (p - start < length)
            {
                byte mask = jpegData[p++];
                int k;
                // Bits are taken most significant first and laid out row by row: a first byte of
                // 0xC0 marks cells (0,0) and (1,0) as set (-1) and the next six as clear (-2).
                for (k = 7; k >= 0; k--)
                {
                    m_Mask[j * m_Width + i] = ((mask & (1 << k)) != 0) ?
                        VOP_MASK_STATE_RAW : VOP_MASK_STATE_NOTINITIALIZED;
                    i++;
                    if (i >= m_Width)
                    {
                        i = 0;
                        j++;
                        // The size check makes the last cell fall on the last bit of the last
                        // byte, so this stop and the end of the outer loop coincide.
                        if (j >= m_Height)
                        {
                            break;
                        }
                    }
                }
            }
        }
        //Encoding isn't completed
        m_maskState = VOP_MASK_STATE_RAW;
        return true;
    }

    /// <summary>
    /// Reads a two-byte object count, then a list of tag and length pairs describing one record
    /// layout, then count fixed-size records. The record size is the sum of the listed lengths and
    /// must be 13, 14, 16 or 21 bytes.
    /// </summary>
    bool ParseObjectMetadata(byte[] jpegData, int start, int length)
    {
        //Set parser start pointer
        int p = start;
        uint objectCount = (uint)jpegData[p++] << 8;
        objectCount |= jpegData[p++];
        //Object data end pointer
        int recordEndPtr = p;
        //object data record size calc
        int offset = 0;
        // Each nonzero tag is followed by its length byte, which adds to the record size; a zero
        // tag ends the list and a second zero byte must follow it. More than
        // OBJECT_GETRECORDSIZELOOP_MAX pairs fails.
        int iter = 0;
         while (jpegData[p++] != 0)
         {
             offset += jpegData[p++];
                iter++;
             if (iter > PORTHOS2_Constants.OBJECT_GETRECORDSIZELOOP_MAX)
             {
                 return false;
             }
         }
        //Endpoint check
        if (jpegData[p] != 0)
        {
            return false;
        }
        // p now points at the first record, while recordEndPtr still points at the first tag of
        // the layout list, which every record reuses.
        p++;

        // The 18 bytes before the records are two count bytes, seven tag and length pairs and two
        // zero bytes; where present, the second test checks that the records end exactly at the
        // payload end. Three 14-byte records need a length of 18 + 42 = 60.
        switch (offset)
        {
            case 13:
                if ((length != 18 + 13 * objectCount)
                    || (start + length != p + offset * objectCount))
                {
                    return false;
                }
                break;

            case 14:
                if ((length != 18 + 14 * objectCount)
                    || (start + length != p + offset * objectCount))
                {
                    return false;
                }
                break;

            case 16:
                if ((length != 18 + 16 * objectCount)
                    || (start + length != p + offset * objectCount))
                {
                    return false;
                }
                break;

            case 21:
                if (length != 18 + 21 * objectCount)
                {
                    return false;
                }
                break;

            default:
                return false;
        }

        // Register detecion object data
        m_Objects = new List<FOP_ObjectData>();
        // Each record is decoded with the same layout list, p stepping one record size per object.
        for (uint iloop = 0; iloop < objectCount; iloop++)
        {
            m_Objects.Add(new FOP_ObjectData(jpegData, (uint)recordEndPtr, (uint)p));
            p += offset;
        }
        return true;
    }

    /// <summary>
    /// Recolours the region reached from each object's seed cell (RepXCoord, YMin) with the lowest
    /// rule number that is both in the object's Rules and triggered in this frame, or with -1 when
    /// none is. The fill starts from whatever the mask holds, so after an object fill it recolours
    /// object indexes.
    /// </summary>
    public void FloodFillRules()
    {
        if (m_maskState != VOP_MASK_STATE_RULEID)
        {
            foreach (FOP_ObjectData pObject in m_Objects)
            {
                uint rules = pObject.Rules;

                int ruleIndex;
                // Rules 0b0110 with triggered mask 0b0100 fills with 2; with triggered mask 0 the
                // loop runs out and the region gets -1.
                for (ruleIndex = 0; ruleIndex < PORTHOS2_Constants.VOP_NUMBER_OF_RULES; ruleIndex++)
                {
                    if (((rules & (1 << ruleIndex)) != 0) &&
                        ((m_TriggeredRules & (1 << ruleIndex)) != 0))
                    {
                        FloodFillAt((int)pObject.RepXCoord, (int)pObject.YMin, ruleIndex);
                        break;
                    }
                }
                if (ruleIndex == PORTHOS2_Constants.VOP_NUMBER_OF_RULES)
                {
                    FloodFillAt((int)pObject.RepXCoord, (int)pObject.YMin, PORTHOS2_Constants.VOP_ELEMENT_FOREGROUND);
                }
            }
            // Set after all objects are filled, so a repeat call does nothing until another fill
            // or a new parse changes the state.
            m_maskState = VOP_MASK_STATE_RULEID;
        }
    }

    /// <summary>
    /// Recolours each object's region from its seed cell with its position in m_Objects, 0 for the
    /// first record, so cell values become indexes usable with GetObjectOrg.
    /// </summary>
    public void FloodFillObjects()
    {
        if (m_maskState != VOP_MASK_STATE_OBJECTID)
        {
            int iObject = 0;
            foreach (FOP_ObjectData pObject in m_Objects)
            {
                FloodFillAt((int)pObject.RepXCoord, (int)pObject.YMin, iObject);
                iObject++;
            }
            m_maskState = VOP_MASK_STATE_OBJECTID;
        }
    }

    /// <summary>
    /// Scanline flood fill over 4-connected cells that share the seed cell's current value, writing
    /// val into each; the seed coordinates must lie within the grid.
    /// </summary>
    private void FloodFillAt(int xStart, int yStart, int val)
    {
        int fillType = m_Mask[yStart * m_Width + xStart];

        // Returning when the seed already holds val is what lets the loop end: every filled cell
        // then differs from fillType and is skipped if popped again.
        if (fillType == val)
        {
            return;
        }

        // The queue holds x and y as consecutive entries, and each pair is read back in the same
        // order.
        Queue<uint> coordsToProcess = new Queue<uint>();

        coordsToProcess.Enqueue((uint)xStart);
        coordsToProcess.Enqueue((uint)yStart);

        while (coordsToProcess.Count != 0)
        {
            uint x = coordsToProcess.First();
            coordsToProcess.Dequeue();
            uint y = coordsToProcess.First();
            coordsToProcess.Dequeue();

            if (m_Mask[y * m_Width + x] != fillType)
            {
                continue;
            }
            // Walk left to the start of the run that contains the popped cell.
            while (x > 0 && (m_Mask[y * m_Width + x - 1] == fillType))
            {
                x--;
            }

            uint xl = x;
            // Fill rightward to the end of the run, queueing the cell above and below each filled
            // cell when it still holds fillType. A row of -1, -1, -2 seeded at x = 1 walks back to
            // x = 0 and fills x = 0 and 1 only.
            while ((xl < m_Width) && (m_Mask[y * m_Width + xl] == fillType))
            {
                m_Mask[y * m_Width + xl] = val;

                if (y > 0 && (m_Mask[(y - 1) * m_Width + xl] == fillType))
                {
                    coordsToProcess.Enqueue(xl);
                    coordsToProcess.Enqueue(y - 1);
                }
                if (y < m_Height - 1 && (m_Mask[(y + 1) * m_Width + xl] == fillType))
                {
                    coordsToProcess.Enqueue(xl);
                    coordsToProcess.Enqueue(y + 1);
                }
                xl++;
            }

        }
    }

    public bool IsValid()
    {
        return m_IsValid;
    }

    public uint GetMajorVersion()
    {
        return m_MajorVersion;
    }

    public uint GetMinorVersion()
    {
        return m_MinorVersion;
    }

    public uint GetFrameNumber()
    {
        return m_FrameNumber;
    }

    public uint GetWidth()
    {
        return m_Width;
    }

    public uint GetHeight()
    {
        return m_Height;
    }

    /// <summary>
    /// Count claimed by frame tag 3; GetNumEncodedObjects gives the records actually decoded.
    /// </summary>
    public uint GetNumDetectedObjects()
    {
        return m_NumObjects;
    }

    public uint GetNumEncodedObjects()
    {
        return (uint)m_Objects.Count;
    }

    public uint GetFloodFillType()
    {
        return m_FloodFillType;
    }

    /// <summary>
    /// Tests bit ruleNum: a mask of 0x5 makes rules 0 and 2 active.
    /// </summary>
    public bool IsRuleActive(uint ruleNum)
    {
        return ((m_ActiveRules >> (int)ruleNum) & 1) != 0;
    }

    public bool IsRuleTriggered(uint ruleNum)
    {
        return ((m_TriggeredRules >> (int)ruleNum) & 1) != 0;
    }
    /// <summary>
    /// ruleNum is a list index here and must be below GetClientDataLength.
    /// </summary>
    public uint GetClientData(uint ruleNum)
    {
        return m_ClientData[(int)ruleNum];
    }
    public uint GetClientDataLength()
    {
        return (uint)m_ClientData.Count;
    }
    /// <summary>
    /// Returns the stored record itself, so changes made by the caller alter the decoder's data.
    /// </summary>
    public FOP_ObjectData GetObjectOrg(uint objectNum)
    {
        return (m_Objects[(int)objectNum]);
    }

    /// <summary>
    /// Reads the cell as it stands, whichever fill last ran.
    /// </summary>
    public int GetBlockInfo(uint x, uint y)
    {
        return m_Mask[y * m_Width + x];
    }

    /// <summary>
    /// The raw type returns the current cell without undoing an earlier fill; the object and rule
    /// types run their fill first, which is skipped when it was the last to run, then read; any
    /// other type gives 0.
    /// </summary>
    public int GetBlockInfo(uint x, uint y, int type)
    {
        if (type == PORTHOS2_Constants.VOP_MASK_TYPE_RAW)
        {
            return m_Mask[y * m_Width + x];
        }
        if (type == PORTHOS2_Constants.VOP_MASK_TYPE_OBJECT)
        {
            FloodFillObjects();
            return m_Mask[y * m_Width + x];
        }
        if (type == PORTHOS2_Constants.VOP_MASK_TYPE_RULE)
        {
            FloodFillRules();
            return m_Mask[y * m_Width + x];
        }

        return 0;


    }

    /// <summary>
    /// Returns the whole Rules mask of the object whose region covers (x, y), after making sure the
    /// mask holds object indexes. Background and unfilled foreground cells hold negative values and
    /// give 0, as do indexes beyond the decoded records.
    /// </summary>
    public uint GetTriggeredRuleMask(uint x, uint y)
    {
        FloodFillObjects();

        int objectId = m_Mask[y * m_Width + x];

        if (objectId < 0 || objectId > PORTHOS2_Constants.FOP_ENCODED_NUMBER_OF_OBJECTS_MAX)
        {
            return 0;
        }

        if (m_Objects.Count < objectId + 1)
        {
            return 0;
        }

        return (m_Objects[objectId].Rules);
    }

    /// <summary>
    /// Hands out a copy, so callers cannot change the decoder's mask through it.
    /// </summary>
    public int[] GetMask()
    {
        return m_Mask == null ? null : (int[])m_Mask.Clone();
    }

};

/// <summary>
/// One detection object's fields, filled from a record whose layout is given by a separate list of
/// tag and length pairs.
/// </summary>
public class FOP_ObjectData
{
    public uint Rules;
    public uint Size;

    public uint XMin;
    public uint YMin;
    public uint XMax;
    public uint YMax;

    /// <summary>
    /// Together with YMin this gives the seed cell for the decoder's flood fills.
    /// </summary>
    public uint RepXCoord;

    public uint Age;
    public uint Stability;

    public uint CenX;
    public uint CenY;

    /// <summary>
    /// Walks the layout list at fieldDefStart until a zero tag and reads each field from the record
    /// at recordStart. Unknown tags are still skipped by their length, so later offsets stay
    /// aligned; fields absent from the layout keep 0.
    /// </summary>
    public FOP_ObjectData(byte[] jpegData, uint fieldDefStart, uint recordStart)
    {
        //Set parser start pointer
        int p = (int)recordStart;

        byte tagNum = jpegData[fieldDefStart++];
        while (tagNum != 0)
        {
            byte tagLength = jpegData[fieldDefStart++];
            int CoordLength;
            switch (tagNum)
            {
                case 1:
                    this.Rules = FOP_Util.ReadBigEndian(jpegData, p, tagLength);
                    break;
                case 2:
                    this.Size = FOP_Util.ReadBigEndian(jpegData, p, tagLength);
                    break;
                case 3:
                    {
                        // The bounding box value splits into four equal coordinates, XMin, YMin,
                        // XMax and YMax: 8 bytes give 2 bytes each.
                        CoordLength = tagLength >> 2;
                        this.XMin = FOP_Util.ReadBigEndian(jpegData, p, CoordLength);
                        this.YMin = FOP_Util.ReadBigEndian(jpegData, p + CoordLength, CoordLength);
                        this.XMax = FOP_Util.ReadBigEndian(jpegData, p + CoordLength * 2, CoordLength);
                        this.YMax = FOP_Util.ReadBigEndian(jpegData, p + CoordLength * 3, CoordLength);
                        break;
                    }
                case 4:
                    this.RepXCoord = FOP_Util.ReadBigEndian(jpegData, p, tagLength);
                    break;
                case 5:
                    this.Age = FOP_Util.ReadBigEndian(jpegData, p, tagLength);
                    break;
                case 6:
                    this.Stability = FOP_Util.ReadBigEndian(jpegData, p, tagLength);
                    break;
                case 7:
                    // The centre splits in two: a 4-byte value gives a 2-byte CenX and a 2-byte
                    // CenY.
                    CoordLength = tagLength >> 1;
                    this.CenX = FOP_Util.ReadBigEndian(jpegData, p, CoordLength);
                    this.CenY = FOP_Util.ReadBigEndian(jpegData, p + CoordLength, CoordLength);
                    break;
                default:
                    break;
            }
            p += tagLength;
            tagNum = jpegData[fieldDefStart++];
        }
    }
    public FOP_ObjectData()
    {
    }

    /// <summary>
    /// Copies every field from other.
    /// </summary>
    public FOP_ObjectData(FOP_ObjectData other)
    {
        Rules = other.Rules;
        Size = other.Size;
        XMin = other.XMin;
        YMin = other.YMin;
        XMax = other.XMax;
        YMax = other.YMax;
        RepXCoord = other.RepXCoord;
        Age = other.Age;
        Stability = other.Stability;
        CenX = other.CenX;
        CenY = other.CenY;
    }
};

/// <summary>
/// Decodes per-rule counter records from a block opened by the 0x58 marker and the start marker,
/// using the same marker, type and length section framing as FOP_Decoder.
/// </summary>
class FOP_OptionInfoDecoder
{
    bool m_IsValid;
    int m_DataLength;

    uint m_MajorVersion;
    uint m_MinorVersion;

    List<PORTHOS2.OptionInfoData> m_OptInfoDataList;

    /// <summary>
    /// One entry per rule is created up front so ParseRuleInfo can write by rule number; entries
    /// are updated in place and never replaced.
    /// </summary>
    public FOP_OptionInfoDecoder()
    {
        m_OptInfoDataList = new List<PORTHOS2.OptionInfoData>(PORTHOS2_Constants.VOP_NUMBER_OF_RULES);
        for (int i = 0; i < PORTHOS2_Constants.VOP_NUMBER_OF_RULES; i++)
        {
            m_OptInfoDataList.Add(new PORTHOS2.OptionInfoData());
        }
        m_IsValid = false;
    }

    /// <summary>
    /// Returns 0 when the block parsed fully, else 1; endIndex is startIndex plus the bytes
    /// counted, including those read before a failure.
    /// </summary>
    public uint SetOptionInfoData(ref byte[] jpegData, int startIndex, out int endIndex)
    {
        uint retVal = 0;

        m_DataLength = 0;
        endIndex = startIndex;

        m_IsValid = false;

        int i = startIndex;

        if (jpegData[i++] == PORTHOS2_Constants.VOP_OPTINFO_MARKER &&
            jpegData[i++] == PORTHOS2_Constants.VOP_DATA_START_MARKER)
        {
            m_DataLength += 2;
            ParseSection(ref jpegData, i);
            if (m_IsValid)
            {
                retVal = 0;
            }
            else
            {
                retVal = 1;
            }
        }
        else
        {
            m_IsValid = false;
            retVal = 1;
        }
        endIndex = startIndex + m_DataLength;

        return retVal;
    }

    /// <summary>
    /// Each section starts with 0x58 and a type byte, type 0 ending the walk; only rule info
    /// sections are accepted, and the walk advances by each section's stated length.
    /// </summary>
    void ParseSection(ref byte[] jpegData, int start)
    {
        //Set parser start pointer
        int p = start;

        m_MajorVersion = jpegData[p++];
        m_MinorVersion = jpegData[p++];
        m_DataLength += 2;

        while (true)
        {
            //APP Marker
            if (jpegData[p++] != PORTHOS2_Constants.VOP_OPTINFO_MARKER)
            {
                //APP Marker isn't set
                return;
            }

            m_DataLength++;
            uint sectionType = jpegData[p++];

            m_DataLength++;
            if (sectionType == PORTHOS2_Constants.VOP_DATA_END_MARKER)
            {
                //End process
                break;
            }

            int sectionLength;

            //Calculation of data length
            sectionLength = jpegData[p++] << 8;
            sectionLength |= jpegData[p++];

            m_DataLength += 2;
            m_DataLength += sectionLength;

            switch (sectionType)
            {
                case PORTHOS2_Constants.RULEINFO_START: //RuleInfo
                    if (!ParseRuleInfo(ref jpegData, p, sectionLength))
                    {
                        return;
                    }
                    break;
                default:
                    return;
            }

            p += sectionLength;
        }
        m_IsValid = true;
    }

    /// <summary>
    /// Expects one record per rule, rules 0 to 15 in order, each a 0x40 tag, the rule number, two
    /// length bytes and four 4-byte big-endian counters; the 16 records take 16 × 20 = 320 bytes.
    /// </summary>
    bool ParseRuleInfo(ref byte[] jpegData, int start, int length)
    {
        //Set parser start pointer
        int p = start;

        for (int RuleNo = 0; RuleNo < PORTHOS2_Constants.VOP_NUMBER_OF_RULES; RuleNo++)
        {
            // A wrong tag or an out-of-order rule number fails the whole section, with the earlier
            // rules already updated.
            if (jpegData[p++] != PORTHOS2_Constants.RULEINFO_RULENO_TAG ||
            jpegData[p++] != RuleNo)
            {
                return false;
            }

            int valueLength;

            //Calculation of data length
            valueLength = jpegData[p++] << 8;
            valueLength |= jpegData[p++];
            m_OptInfoDataList[RuleNo].count = FOP_Util.ReadBigEndian(jpegData, p, PORTHOS2_Constants.RULEINFO_COUNT_LENGTH);
            p += PORTHOS2_Constants.RULEINFO_COUNT_LENGTH;
            m_OptInfoDataList[RuleNo].countTime = FOP_Util.ReadBigEndian(jpegData, p, PORTHOS2_Constants.RULEINFO_COUNT_TIME_LENGTH);
            p += PORTHOS2_Constants.RULEINFO_COUNT_TIME_LENGTH;
            m_OptInfoDataList[RuleNo].countStopTime = FOP_Util.ReadBigEndian(jpegData, p, PORTHOS2_Constants.RULEINFO_COUNT_STOPTIME_LENGTH);
            p += PORTHOS2_Constants.RULEINFO_COUNT_STOPTIME_LENGTH;
            m_OptInfoDataList[RuleNo].crowdDegree = FOP_Util.ReadBigEndian(jpegData, p, PORTHOS2_Constants.RULEINFO_CROWD_LENGTH);
            p += PORTHOS2_Constants.RULEINFO_CROWD_LENGTH;
        }
        return true;
    }

    public bool IsValid()
    {
        return m_IsValid;
    }

    public uint GetMajorVersion()
    {
        return m_MajorVersion;
    }

    public uint GetMinorVersion()
    {
        return m_MinorVersion;
    }

    public uint GetCrowdDegree(uint ruleNum)
    {
        return m_OptInfoDataList[(int)ruleNum].crowdDegree;
    }

    /// <summary>
    /// Returns the stored entry itself, which the caller then shares with the decoder.
    /// </summary>
    public PORTHOS2.OptionInfoData GetOptionInfo(uint ruleNum)
    {
        return (m_OptInfoDataList[(int)ruleNum]);
    }


};

namespace PORTHOS2
{
    /// <summary>
    /// Four counters for one rule; both constructors set every property.
    /// </summary>
    public class OptionInfoData
    {
        public uint count { get; set; }
        public uint countTime { get; set; }
        public uint countStopTime { get; set; }
        public uint crowdDegree { get; set; }

        public OptionInfoData(OptionInfoData optInfo)
        {
            count = optInfo.count;
            countTime = optInfo.countTime;
            countStopTime = optInfo.countStopTime;
            crowdDegree = optInfo.crowdDegree;
        }

        public OptionInfoData()
        {
            count = 0;
            countTime = 0;
            countStopTime = 0;
            crowdDegree = 0;
        }
    };
}

/// <summary>
/// Decodes tracking data. A track list section gives the frame number, track count, track IDs and a
/// rule value per ID, and a track metadata section gives fixed-size records whose layout list is
/// shared by all tracks.
/// </summary>
class FOP_TrackDecoder
{
    bool m_IsValid;
    int m_DataLength;

    uint m_MajorVersion;
    uint m_MinorVersion;

    uint m_FrameNumber;

    uint m_TrackCount;
    List<uint> m_TrackIDList;
    /// <summary>
    /// Maps a track ID to the rule value from track list tag 4; tracks without an entry keep their
    /// default Rules.
    /// </summary>
    Dictionary<uint, uint> m_TrackIDInfoDict;

    List<PORTHOS2.TrackData> m_TrackDataList;

    public FOP_TrackDecoder()
    {
        m_TrackIDList = new List<uint>(PORTHOS2_Constants.ENCODED_NUMBER_OF_TRACKS_MAX);
        m_TrackIDInfoDict = new Dictionary<uint, uint>(PORTHOS2_Constants.ENCODED_NUMBER_OF_TRACKS_MAX);
        m_TrackDataList = new List<PORTHOS2.TrackData>();
        m_IsValid = false;
    }

    /// <summary>
    /// Works like FOP_Decoder.SetFopData, but with the 0x51 marker: 0 on success, else 1, and
    /// endIndex just past the counted bytes.
    /// </summary>
    public uint SetTrackData(ref byte[] jpegData, int startIndex, out int endIndex)
    {
        uint retVal = 0;

        m_DataLength = 0;
        endIndex = startIndex;

        m_IsValid = false;

        int i = startIndex;

        if (jpegData[i++] == PORTHOS2_Constants.VOP_TRACKDATA_MARKER &&
            jpegData[i++] == PORTHOS2_Constants.VOP_DATA_START_MARKER)
        {
            m_DataLength += 2;
            ParseSection(ref jpegData, i);
            if (m_IsValid)
            {
                retVal = 0;
            }
            else
            {
                retVal = 1;
            }
        }
        else
        {
            m_IsValid = false;
            retVal = 1;
        }
        endIndex = startIndex + m_DataLength;
        return retVal;
    }

    /// <summary>
    /// Accepts only section types 1 and 3; the list section must come before the metadata section,
    /// whose count is checked against it.
    /// </summary>
    void ParseSection(ref byte[] jpegData, int start)
    {
        //Set parser start pointer
        int p = start;

        m_MajorVersion = jpegData[p++];
        m_MinorVersion = jpegData[p++];
        m_DataLength += 2;

        while (true)
        {
            //APP Marker
            if (jpegData[p++] != PORTHOS2_Constants.VOP_TRACKDATA_MARKER)
            {
                //APP Marker isn't set
                return;
            }

            m_DataLength++;
            uint sectionType = jpegData[p++];

            m_DataLength++;
            if (sectionType == PORTHOS2_Constants.VOP_DATA_END_MARKER)
            {
                //End process
                break;
            }

            int sectionLength;

            //Calculation of data length
            sectionLength = jpegData[p++] << 8;
            sectionLength |= jpegData[p++];

            m_DataLength += 2;
            m_DataLength += sectionLength;

            switch (sectionType)
            {
                case PORTHOS2_Constants.TRACKLIST_START://TrackList
                    if (!ParseTrackList(ref jpegData, p, sectionLength))
                    {
                        return;
                    }
                    break;

                case PORTHOS2_Constants.TRACKMETADATA_START://TrackData
                    if (!ParseTrackMetadata(jpegData, p, sectionLength))
                    {
                        return;
                    }
                    break;

                case 2:
                    return;
                default:
                    return;
            }
            p += sectionLength;
        }
        m_IsValid = true;
    }

    /// <summary>
    /// Tags 1 and 2 use a one-byte length and require the next tag number to follow; tags 3 and 4
    /// use a two-byte length, high byte first.
    /// </summary>
    bool ParseTrackList(ref byte[] jpegData, int start, int length)
    {
        //Set parser start pointer
        int p = start;
        while (p - start < length)
        {
            int listNum, valueLength, infoNum, infoLength, i;
            byte tagNum = jpegData[p++];
            int tagLength = jpegData[p++];
            switch (tagNum)
            {
                case 1: //Get Frame Number
                    m_FrameNumber = FOP_Util.ReadBigEndian(jpegData, p, tagLength);
                    //Endpoint check
                    if (2 != jpegData[p + tagLength])
                    {
                        return false;
                    }
                    break;
                case 2: //Get Track Count
                    m_TrackCount = FOP_Util.ReadBigEndian(jpegData, p, tagLength);
                    //Endpoint check
                    if (3 != jpegData[p + tagLength])
                    {
                        return false;
                    }
                    break;

                case 3: // TrackID List
                    // The length byte becomes the high byte and the next byte the low one:
                    // 0x00,0x0C gives 12 bytes, read as 12 >> 2 = 3 IDs of 12 / 3 = 4 bytes each.
                    tagLength <<= 8;
                    tagLength |= jpegData[p++];
                    listNum = tagLength >> 2;
                    valueLength = listNum == 0 ? 0 : tagLength / listNum;
                    for (int iloop = 0; iloop < listNum; iloop++)
                    {
                        m_TrackIDList.Add(FOP_Util.ReadBigEndian(jpegData, p + iloop * valueLength, valueLength));
                    }
                    //Endpoint check
                    if (4 != jpegData[p + tagLength])
                    {
                        return false;
                    }
                    break;

                // The i-th value pairs with the i-th ID from tag 3, so tag 3 must come first with
                // at least as many IDs.
                case 4: // TrackID and Info Rule
                    tagLength <<= 8;
                    tagLength |= jpegData[p++];
                    infoNum = tagLength >> 2;
                    infoLength = infoNum == 0 ? 0 : tagLength / infoNum;
                    for (i = 0; i < infoNum; i++)
                    {
                        m_TrackIDInfoDict[m_TrackIDList[i]] = FOP_Util.ReadBigEndian(jpegData, p + i * infoLength, infoLength);
                    }
                    break;
                // A 0x51 tag is stepped over unless the value's second byte is 3, which fails the
                // section.
                case (int)PORTHOS2_Constants.VOP_TRACKDATA_MARKER:
                    if (3 == jpegData[p + 1])
                    {
                        return false;
                    }
                    break;
                default:
                    return false;
            }
            p += tagLength;
        }
        return true;
    }

    /// <summary>
    /// Checks the record count against the track list, validates the layout with GetTrackDataSize,
    /// then decodes count records and stores them in the order read.
    /// </summary>
    bool ParseTrackMetadata(byte[] jpegData, int start, int length)
    {
        //Set parser start pointer
        int p = start;

        uint trackCount = Convert.ToUInt32(jpegData[p++] << 8);
        trackCount |= jpegData[p++];
        if (m_TrackCount != trackCount)
        {
            return false;
        }
        int recordStart = p;

        int recordEndPtr = 0;

        // recordStart points at the layout list; recordEndPtr comes back pointing at the first
        // record.
        int trackDataSize = GetTrackDataSize(jpegData, recordStart, length, out recordEndPtr);

        if (trackDataSize < 0)
        {
            return false;
        }
        int start_field = recordEndPtr;
        // The layout list is walked again from its start for every track, while start_field runs
        // on across records, which therefore lie back to back.
        for (int i = 0; i < trackCount; i++)
        {
            PORTHOS2.TrackData track = new PORTHOS2.TrackData();
            p = recordStart;
            byte field = jpegData[p++];
            while (field != 0)
            {
                byte fieldLength = jpegData[p++];
                switch (field)
                {
                    case 1:
                        track.TrackID = FOP_Util.ReadBigEndian(jpegData, start_field, fieldLength);
                        break;
                    case 2:
                        track.CenX = FOP_Util.ReadBigEndian(jpegData, start_field, fieldLength);
                        break;
                    case 3:
                        track.CenY = FOP_Util.ReadBigEndian(jpegData, start_field, fieldLength);
                        break;
                    case 4:
                        track.Width = FOP_Util.ReadBigEndian(jpegData, start_field, fieldLength);
                        break;
                    case 5:
                        track.Height = FOP_Util.ReadBigEndian(jpegData, start_field, fieldLength);
                        break;
                    case 6:
                        track.Event = FOP_Util.ReadBigEndian(jpegData, start_field, fieldLength);
                        break;
                    default:
                        break;
                }
                start_field += fieldLength;
                field = jpegData[p++];
            }
            // Rules come from the track list map when it holds this ID.
            if (m_TrackIDInfoDict.ContainsKey(track.TrackID))
            {
                track.Rules = m_TrackIDInfoDict[track.TrackID];
            }
            track.SetTrackCoord();
            m_TrackDataList.Add(track);
        }
        return true;
    }

    /// <summary>
    /// Sums the layout list's lengths as ParseObjectMetadata does, requires 14-byte records and a
    /// payload of 16 + 14 × count bytes (two count bytes, twelve list bytes and two zero bytes);
    /// two tracks need 44. Returns -1 on any mismatch, otherwise 14 with recordStart set past the
    /// list.
    /// </summary>
    private int GetTrackDataSize(byte[] jpegData, int start, int length, out int recordStart)
    {
        int offset = 0;
        recordStart = start;
        int p = start;
        int iter = 0;

        while (jpegData[p++] != 0)
        {
            offset += jpegData[p++];
            iter++;
            if (iter > 255)
            {
                return -1;
            }
        }

        if (jpegData[p] != 0)
        {
            return -1;
        }

        p++;

        int recCheck = 14;
        if (offset != recCheck)
        {
            return -1;
        }

        int trackListSize = 2;
        int trackRangeSize = 12;
        int offsetSize = 2;
        if (length != (trackListSize +
        trackRangeSize +
        offsetSize +
        offset * m_TrackCount))
        {
            return -1;
        }
        recordStart = p;
        return offset;
    }

    public bool IsValid()
    {
        return m_IsValid;
    }

    public uint GetMajorVersion()
    {
        return m_MajorVersion;
    }

    public uint GetMinorVersion()
    {
        return m_MinorVersion;
    }

    public uint GetFrameNumber()
    {
        return m_FrameNumber;
    }

    public List<uint> GetTrackIDList()
    {
        return m_TrackIDList;
    }

    /// <summary>
    /// Linear search by ID: the first match is returned as a new TrackData built from the stored
    /// one, and null means no track has that ID.
    /// </summary>
    public PORTHOS2.TrackData GetTrackData(uint id)
    {
        foreach (PORTHOS2.TrackData trackData in m_TrackDataList)
        {
            if (trackData.TrackID == id)
            {
                return new PORTHOS2.TrackData(trackData);
            }
        }
        return null;
    }
};
