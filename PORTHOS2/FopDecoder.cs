namespace PORTHOS2
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Class for extracting FOP blob, track, and option info data from a JPEG file.
    /// </summary>
    public class FopDecoder
    {
        #region constants and enums
        /// <summary>
        /// These equal the raw cell values that FOP_Decoder.ParseMask writes. A clear bitmap bit
        /// becomes -2 and a set bit becomes -1.
        /// </summary>
        public const int ELEMENT_BACKGROUND = -2;
        public const int ELEMENT_FOREGROUND = -1;

        /// <summary>
        /// GetBlockInfo rejects any type outside the range MASK_TYPE_OBJECT to MASK_TYPE_RULE.
        /// </summary>
        public const int MASK_TYPE_OBJECT = 0;      // 0 indicates the data mask is for a specific object
        public const int MASK_TYPE_RULE = 1;        // 1 indicates the data mask is for a specific rule
        #endregion

        #region class variables

        /// <summary>
        /// The three decoders stay null until SetFopData creates them. Every getter checks
        /// m_isInitialized first, so a null decoder is not read through that path.
        /// </summary>
        private FOP_Decoder m_blobDecoder;
        private FOP_TrackDecoder m_trackDecoder;
        private FOP_OptionInfoDecoder m_OptInfoDecoder;
        /// <summary>
        /// Holds one entry per encoded object, in blob order, so GetObject(i) and object ID i in
        /// the object mask refer to the same object.
        /// </summary>
        private List<ObjectData> m_objects;
        /// <summary>
        /// Null until a mask is first requested. After that it holds a snapshot of the decoder's
        /// mask taken right after the latest flood fill.
        /// </summary>
        private List<int> m_mask;
        /// <summary>
        /// Holds the outcome of the last CopyNativeMask. PTS_InvalidMask means the decoder had no
        /// mask to copy.
        /// </summary>
        private UInt32 m_maskError;
        /// <summary>
        /// Set to true only at the very end of a successful SetFopData. A failed or throwing call
        /// leaves it false, so all getters then report not initialized.
        /// </summary>
        private bool m_isInitialized;
        #endregion

        #region constructors
        /// <summary>
        /// Parameterless constructor
        /// </summary>
        public FopDecoder()
        {
            m_maskError = 0;
            m_isInitialized = false;
        }
        #endregion

        #region public methods
        /// <summary>
        /// Identify if a rule is active by number
        /// </summary>
        public bool IsRuleActive(UInt32 ruleNum)
        {
            // Any exception, including one from a decoder, is reported as false. A caller cannot
            // tell it apart from an inactive rule.
            try
            {
                if (!m_isInitialized) return false;
                // ruleNum is unsigned, so only the upper bound can reject it. An out-of-range rule
                // reads as false, not as an error.
                if (ruleNum < 0 || ruleNum >= PORTHOS2_Constants.VOP_NUMBER_OF_RULES)
                {
                    return false;
                }

                return m_blobDecoder.IsRuleActive(ruleNum);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Identify if a rule was triggered by number
        /// </summary>
        public bool IsRuleTriggered(UInt32 ruleNum)
        {
            try
            {
                if (!m_isInitialized) return false;
                if (ruleNum < 0 || ruleNum >= PORTHOS2_Constants.VOP_NUMBER_OF_RULES)
                {
                    return false;
                }

                return m_blobDecoder.IsRuleTriggered(ruleNum);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Set FOP data for reading FOP messages
        /// </summary>
        public UInt32 SetFopData(Byte[] jpegData)
        {
            // All previous frame state is discarded before parsing. After a failed call, data from
            // the previous frame is no longer readable.
            try
            {
                UInt32 errCode = (UInt32)PORTHOS2_ErrorCode.PTS2_ErrorCodes_t.PTS_Error;

                if (m_mask != null)
                {
                    m_mask.Clear();
                    m_mask.Capacity = 0;
                }

                if (m_objects != null)
                {
                    m_objects.Clear();
                    m_objects.Capacity = 0;
                }


                m_mask = null;
                m_objects = null;
                m_blobDecoder = null;
                m_trackDecoder = null;
                m_OptInfoDecoder = null;
                // Fresh decoders are needed because FOP_TrackDecoder appends to its track ID list
                // and track data list. Reusing one would pile up tracks from earlier frames.
                m_blobDecoder = new FOP_Decoder();
                m_trackDecoder = new FOP_TrackDecoder();
                m_OptInfoDecoder = new FOP_OptionInfoDecoder();
                m_maskError = 0;
                m_isInitialized = false;

                // A null jpegData throws here and returns PTS_SystemNotExpected, with
                // m_isInitialized still false.
                UInt32 retVal = SetData(ref jpegData, (UInt32)jpegData.Length);
                if (retVal == (UInt32)PORTHOS2_ErrorCode.PTS2_ErrorCodes_t.PTS_Error)
                {
                    return errCode;
                }

                // The decoders' own validity flags decide whether the data is usable,
                // independently of SetData's combined result.
                if (!m_blobDecoder.IsValid() || !m_trackDecoder.IsValid() || !m_OptInfoDecoder.IsValid())
                {
                    m_isInitialized = false;
                    return (UInt32)PORTHOS2_ErrorCode.PTS2_ErrorCodes_t.PTS_Error;
                }

                UInt32 encodedObjects = m_blobDecoder.GetNumEncodedObjects();

                // encodedObjects comes from the parsed object segment. A frame without that
                // segment throws inside GetNumEncodedObjects, which lands in the catch.
                m_objects = new List<ObjectData>((int)encodedObjects);
                for (int i = 0; i < encodedObjects; i++)
                {
                    m_objects.Add(new ObjectData(m_blobDecoder.GetObjectOrg((uint)i)));
                }
                errCode = (UInt32)PORTHOS2_ErrorCode.PTS2_ErrorCodes_t.PTS_Success;
                m_isInitialized = true;
                return errCode;
            }
            catch (Exception)
            {
                return (UInt32)PORTHOS2_ErrorCode.PTS2_ErrorCodes_t.PTS_SystemNotExpected;
            }
        }

        /// <summary>
        /// Get the major version number
        /// </summary>
        public UInt32 GetMajorVersion(ref UInt32 major)
        {
            try
            {
                if (!m_isInitialized) return (UInt32)PORTHOS2_ErrorCode.PTS2_ErrorCodes_t.PTS_NotInitialized;
                major = m_blobDecoder.GetMajorVersion();
                return (UInt32)PORTHOS2_ErrorCode.PTS2_ErrorCodes_t.PTS_Success;
            }
            catch (Exception)
            {
                return (UInt32)PORTHOS2_ErrorCode.PTS2_ErrorCodes_t.PTS_Error;
            }
        }

        /// <summary>
        /// Get the minor version number
        /// </summary>
        public UInt32 GetMinorVersion(ref UInt32 minor)
        {
            try
            {
                if (!m_isInitialized) return (UInt32)PORTHOS2_ErrorCode.PTS2_ErrorCodes_t.PTS_NotInitialized;
                minor = m_blobDecoder.GetMinorVersion();
                return (UInt32)PORTHOS2_ErrorCode.PTS2_ErrorCodes_t.PTS_Success;
            }
            catch (Exception)
            {
                return (UInt32)PORTHOS2_ErrorCode.PTS2_ErrorCodes_t.PTS_Error;
            }
        }

        /// <summary>
        /// Get the encoding frame number that the FOP data is associated with.
        /// </summary>
        public UInt32 GetFrameNumber(ref UInt32 frameNum)
        {
            try
            {
                if (!m_isInitialized) return (UInt32)PORTHOS2_ErrorCode.PTS2_ErrorCodes_t.PTS_NotInitialized;
                frameNum = m_blobDecoder.GetFrameNumber();
                return (UInt32)PORTHOS2_ErrorCode.PTS2_ErrorCodes_t.PTS_Success;
            }
            catch (Exception)
            {
                return (UInt32)PORTHOS2_ErrorCode.PTS2_ErrorCodes_t.PTS_Error;
            }
        }

        /// <summary>
        /// Get the flood fill type (i.e. 4-side connectivity or 8-side)
        /// </summary>
        public UInt32 GetFloodFillType(ref UInt32 floodFillType)
        {
            try
            {
                if (!m_isInitialized) return (UInt32)PORTHOS2_ErrorCode.PTS2_ErrorCodes_t.PTS_NotInitialized;
                floodFillType = m_blobDecoder.GetFloodFillType();
                return (UInt32)PORTHOS2_ErrorCode.PTS2_ErrorCodes_t.PTS_Success;
            }
            catch (Exception)
            {
                return (UInt32)PORTHOS2_ErrorCode.PTS2_ErrorCodes_t.PTS_Error;
            }
        }

        /// <summary>
        /// Retrieve the additional data that the testcase was completed with. This
        /// field is free-form and can be used by the testcase to encode additional
        /// ground-truth information not accounted for in the base PORTHOS data structures.
        /// </summary>
        public UInt32 GetClientData(UInt32 ruleNum, ref UInt32 clientData)
        {
            try
            {
                if (!m_isInitialized) return (UInt32)PORTHOS2_ErrorCode.PTS2_ErrorCodes_t.PTS_NotInitialized;
                if (ruleNum < 0 || ruleNum >= PORTHOS2_Constants.VOP_NUMBER_OF_RULES)
                {
                    return (UInt32)PORTHOS2_ErrorCode.PTS2_ErrorCodes_t.PTS_ValidationInvalidInput;
                }

                // Client data holds one 16-bit value per entry. A frame without tag 7 leaves the
                // list null, so this call throws and the method returns PTS_Error.
                if (ruleNum >= m_blobDecoder.GetClientDataLength())
                {
                    return (UInt32)PORTHOS2_ErrorCode.PTS2_ErrorCodes_t.PTS_ValidationInvalidInput;
                }

                clientData = m_blobDecoder.GetClientData(ruleNum);
                return (UInt32)PORTHOS2_ErrorCode.PTS2_ErrorCodes_t.PTS_Success;
            }
            catch (Exception)
            {
                return (UInt32)PORTHOS2_ErrorCode.PTS2_ErrorCodes_t.PTS_Error;
            }
        }

        /// <summary>
        /// Get the width of the bounds of the coordinate space.  Generally this value will be
        /// equal to the width of the testcase.
        /// </summary>
        public UInt32 GetWidth(ref UInt32 width)
        {
            try
            {
                if (!m_isInitialized) return (UInt32)PORTHOS2_ErrorCode.PTS2_ErrorCodes_t.PTS_NotInitialized;
                // width is written before the range check. The caller sees the decoded value even
                // when PTS_InvalidBitmapSize is returned.
                width = m_blobDecoder.GetWidth();
                if (width < PORTHOS2_Constants.FOP_ENCODED_BITMAPSIZE_WIDTH_MIN || width > PORTHOS2_Constants.FOP_ENCODED_BITMAPSIZE_WIDTH_MAX)
                {
                    return (UInt32)PORTHOS2_ErrorCode.PTS2_ErrorCodes_t.PTS_InvalidBitmapSize;
                }
                return (UInt32)PORTHOS2_ErrorCode.PTS2_ErrorCodes_t.PTS_Success;
            }
            catch (Exception)
            {
                return (UInt32)PORTHOS2_ErrorCode.PTS2_ErrorCodes_t.PTS_SystemNotExpected;
            }
        }

        /// <summary>
        /// Get the height of the bounds of the coordinate space.  Generally this value will be
        /// equal to the height of the testcase.
        /// </summary>
        public UInt32 GetHeight(ref UInt32 height)
        {
            try
            {
                if (!m_isInitialized) return (UInt32)PORTHOS2_ErrorCode.PTS2_ErrorCodes_t.PTS_NotInitialized;
                height = m_blobDecoder.GetHeight();
                if (height < PORTHOS2_Constants.FOP_ENCODED_BITMAPSIZE_HEIGHT_MIN || height > PORTHOS2_Constants.FOP_ENCODED_BITMAPSIZE_HEIGHT_MAX)
                {
                    return (UInt32)PORTHOS2_ErrorCode.PTS2_ErrorCodes_t.PTS_InvalidBitmapSize;
                }
                return (UInt32)PORTHOS2_ErrorCode.PTS2_ErrorCodes_t.PTS_Success;
            }
            catch (Exception)
            {
                return (UInt32)PORTHOS2_ErrorCode.PTS2_ErrorCodes_t.PTS_SystemNotExpected;
            }
        }

        /// <summary>
        /// Get the total number of objects detected in the current frame.
        /// </summary>
        public UInt32 GetNumDetectedObjects(ref UInt32 numDetectedObjects)
        {
            try
            {
                if (!m_isInitialized) return (UInt32)PORTHOS2_ErrorCode.PTS2_ErrorCodes_t.PTS_NotInitialized;
                // The count is written before validation, so the caller receives it even with
                // PTS_ValidationInvalidOutput.
                numDetectedObjects = m_blobDecoder.GetNumDetectedObjects();
                if (numDetectedObjects < PORTHOS2_Constants.FOP_DETECTED_NUMBER_OF_OBJECTS_MIN || numDetectedObjects > PORTHOS2_Constants.FOP_DETECTED_NUMBER_OF_OBJECTS_MAX)
                {
                    return (UInt32)PORTHOS2_ErrorCode.PTS2_ErrorCodes_t.PTS_ValidationInvalidOutput;
                }
                return (UInt32)PORTHOS2_ErrorCode.PTS2_ErrorCodes_t.PTS_Success;
            }
            catch (Exception)
            {
                return (UInt32)PORTHOS2_ErrorCode.PTS2_ErrorCodes_t.PTS_Error;
            }
        }

        /// <summary>
        /// Get the number of objects detected in the current frame that were included in the
        /// FULL FOP encoded blob.  The number of encoded FOP objects may be equal to or less
        /// than the total number of objects detected.  To read all of the encoded objects
        /// for a frame you need only call GetObject() successively from 0 to the number
        /// of encoded objects returned by this function.
        /// </summary>
        public UInt32 GetNumEncodedObjects(ref UInt32 numEncodedObjects)
        {
            try
            {
                if (!m_isInitialized) return (UInt32)PORTHOS2_ErrorCode.PTS2_ErrorCodes_t.PTS_NotInitialized;
                UInt32 numDetectedObjects = 0;
                numDetectedObjects = m_blobDecoder.GetNumDetectedObjects();
                // An encoded count larger than the detected count returns PTS_Error and leaves
                // numEncodedObjects unchanged.
                if (numDetectedObjects < m_objects.Count)
                {
                    return (UInt32)PORTHOS2_ErrorCode.PTS2_ErrorCodes_t.PTS_Error;
                }
                numEncodedObjects = (UInt32)m_objects.Count;
                if (numEncodedObjects < PORTHOS2_Constants.FOP_ENCODED_NUMBER_OF_OBJECTS_MIN || numEncodedObjects > PORTHOS2_Constants.FOP_ENCODED_NUMBER_OF_OBJECTS_MAX)
                {
                    return (UInt32)PORTHOS2_ErrorCode.PTS2_ErrorCodes_t.PTS_ValidationInvalidOutput;
                }
                return (UInt32)PORTHOS2_ErrorCode.PTS2_ErrorCodes_t.PTS_Success;
            }
            catch (Exception)
            {
                return (UInt32)PORTHOS2_ErrorCode.PTS2_ErrorCodes_t.PTS_Error;
            }
        }

        /// <summary>
        /// Get the object structure information for the current detected object.  The Age, Stability,
        /// CenX, CenY, XMin, YMin, XMax, YMax, and Size must all be considered valid as they contain the
        /// full coordinate space of the detected object.
        /// </summary>
        public UInt32 GetObject(UInt32 objectNum, ref ObjectData objData)
        {
            // objectNum is the index number of the object
            try
            {
                if (!m_isInitialized) return (UInt32)PORTHOS2_ErrorCode.PTS2_ErrorCodes_t.PTS_NotInitialized;
                UInt32 numEncodedObjects = 0;
                numEncodedObjects = m_blobDecoder.GetNumEncodedObjects();
                // objectNum must be below the decoder's encoded count and also within the
                // configured GETOBJECTS bounds. The "< 0" test can never be true for an unsigned
                // value.
                if (objectNum < 0 || objectNum >= numEncodedObjects ||
                    objectNum < PORTHOS2_Constants.FOP_ENCODED_NUMBER_OF_GETOBJECTS_MIN || objectNum > PORTHOS2_Constants.FOP_ENCODED_NUMBER_OF_GETOBJECTS_MAX)
                {
                    return (UInt32)PORTHOS2_ErrorCode.PTS2_ErrorCodes_t.PTS_ValidationInvalidInput;
                }
                objData = m_objects[(int)objectNum];
                return (UInt32)PORTHOS2_ErrorCode.PTS2_ErrorCodes_t.PTS_Success;
            }
            catch (Exception)
            {
                return (UInt32)PORTHOS2_ErrorCode.PTS2_ErrorCodes_t.PTS_Error;
            }
        }

        /// <summary>
        /// At any block within the coordinate space, identify which objects or rules are present,
        /// depending on the mask type given.
        /// </summary>
        public UInt32 GetBlockInfo(UInt32 x, UInt32 y, Int32 type, ref int blockInfo)
        {
            try
            {
                if (!m_isInitialized) return (UInt32)PORTHOS2_ErrorCode.PTS2_ErrorCodes_t.PTS_NotInitialized;
                UInt32 width = 0;
                UInt32 height = 0;
                // The return codes are not checked. The dimensions are written even when out of
                // range, and here they serve only as bounds for x and y.
                GetWidth(ref width);
                GetHeight(ref height);
                if (x >= width || y >= height || type < MASK_TYPE_OBJECT || type > MASK_TYPE_RULE)
                {
                    return (UInt32)PORTHOS2_ErrorCode.PTS2_ErrorCodes_t.PTS_ValidationInvalidInput;
                }
                // For the object and rule types the decoder first flood-fills its mask in place.
                // This changes what later raw reads and mask copies return.
                blockInfo = m_blobDecoder.GetBlockInfo(x, y, type);
                return (UInt32)PORTHOS2_ErrorCode.PTS2_ErrorCodes_t.PTS_Success;
            }
            catch (Exception)
            {
                return (UInt32)PORTHOS2_ErrorCode.PTS2_ErrorCodes_t.PTS_SystemNotExpected;
            }
        }

        /// <summary>
        /// At any block within the coordinate space, return a 16-bit mask indicating which
        /// rules are triggered.
        /// </summary>
        public UInt32 GetTriggeredRuleMask(UInt32 x, UInt32 y, ref UInt32 ruleMask)
        {
            try
            {
                if (!m_isInitialized) return (UInt32)PORTHOS2_ErrorCode.PTS2_ErrorCodes_t.PTS_NotInitialized;
                UInt32 width = 0;
                UInt32 height = 0;
                GetWidth(ref width);
                GetHeight(ref height);
                if (x >= width || y >= height)
                {
                    return (UInt32)PORTHOS2_ErrorCode.PTS2_ErrorCodes_t.PTS_ValidationInvalidInput;
                }

                // The decoder converts its mask to object IDs before the lookup. Any later raw
                // block read sees object IDs, not bitmap values.
                ruleMask = m_blobDecoder.GetTriggeredRuleMask(x, y);
                return (UInt32)PORTHOS2_ErrorCode.PTS2_ErrorCodes_t.PTS_Success;
            }
            catch (Exception)
            {
                return (UInt32)PORTHOS2_ErrorCode.PTS2_ErrorCodes_t.PTS_SystemNotExpected;
            }
        }

        /// <summary>
        /// Generate the final object ID map.  This flood-fill generates a mask where each detected
        /// object has its own unique region in the mask.
        /// </summary>
        public UInt32 GetObjectIdMask(int[] objectIdMask)
        {
            try
            {
                if (!m_isInitialized) return (UInt32)PORTHOS2_ErrorCode.PTS2_ErrorCodes_t.PTS_NotInitialized;
                if (m_mask == null)
                {
                    CopyNativeMask();
                }

                // The fill rewrites the decoder's own mask. GetMask returns a clone, so the copy
                // must be taken after the fill to include the IDs.
                m_blobDecoder.FloodFillObjects();

                CopyNativeMask();

                // This is reached only when the decoder holds no mask and the fill did not throw.
                // A fill over objects with no mask throws and returns PTS_Error instead.
                if (m_maskError == (UInt32)PORTHOS2_ErrorCode.PTS2_ErrorCodes_t.PTS_InvalidMask)
                {
                    return (UInt32)PORTHOS2_ErrorCode.PTS2_ErrorCodes_t.PTS_ValidationInvalidInput;
                }

                m_maskError = 0;

                // The caller's array must hold at least width * height entries. For example, a 64
                // x 48 bitmap needs 3072. A shorter or null array throws and returns PTS_Error.
                for (int i = 0; i < m_mask.Count; i++)
                {
                    objectIdMask[i] = m_mask[i];
                }

                return (UInt32)PORTHOS2_ErrorCode.PTS2_ErrorCodes_t.PTS_Success;
            }
            catch (Exception)
            {
                return (UInt32)PORTHOS2_ErrorCode.PTS2_ErrorCodes_t.PTS_Error;
            }
        }

        /// <summary>
        /// Generate the final rule ID map.  This flood-fill generates a mask where each detected
        /// rule has its own unique region in the mask.
        /// </summary>
        public UInt32 GetRuleIdMask(int[] ruleIdMask)
        {
            try
            {
                if (!m_isInitialized) return (UInt32)PORTHOS2_ErrorCode.PTS2_ErrorCodes_t.PTS_NotInitialized;
                if (m_mask == null)
                {
                    CopyNativeMask();
                }

                // A rule fill over a mask that already holds object IDs recolors each object's
                // region. Calling it a second time does nothing until an object fill runs in
                // between.
                m_blobDecoder.FloodFillRules();

                CopyNativeMask();

                if (m_maskError == (UInt32)PORTHOS2_ErrorCode.PTS2_ErrorCodes_t.PTS_InvalidMask)
                {
                    return (UInt32)PORTHOS2_ErrorCode.PTS2_ErrorCodes_t.PTS_ValidationInvalidInput;
                }

                m_maskError = 0;

                for (int i = 0; i < m_mask.Count; i++)
                {
                    ruleIdMask[i] = m_mask[i];
                }

                return (UInt32)PORTHOS2_ErrorCode.PTS2_ErrorCodes_t.PTS_Success;
            }
            catch (Exception)
            {
                return (UInt32)PORTHOS2_ErrorCode.PTS2_ErrorCodes_t.PTS_Error;
            }
        }

        /// <summary>
        /// Replaces m_mask with a fresh copy of the decoder's mask. It sets m_maskError to
        /// PTS_InvalidMask when the decoder has none, in which case m_mask stays null.
        /// </summary>
        private void CopyNativeMask()
        {
            if (m_mask != null)
            {
                m_mask.Clear();
                m_mask.Capacity = 0;
                m_mask = null;
            }

            int[] tempMask = m_blobDecoder.GetMask();

            if (tempMask == null)
            {
                m_maskError = (UInt32)PORTHOS2_ErrorCode.PTS2_ErrorCodes_t.PTS_InvalidMask;
            }
            else
            {
                m_maskError = (UInt32)PORTHOS2_ErrorCode.PTS2_ErrorCodes_t.PTS_Success;
            }

            m_mask = tempMask == null ? null : new List<int>(tempMask.ToArray());
        }

        public List<UInt32> GetTrackIDList()
        {
            try
            {
                if (!m_isInitialized) return null;
                // Returns a new list, so changes by the caller do not reach the track decoder.
                // Returns null when uninitialized or on an exception.
                return new List<UInt32>(m_trackDecoder.GetTrackIDList());
            }
            catch (Exception)
            {
                return null;
            }
        }

        public UInt32 GetTrack(UInt32 trackID, ref TrackData trackData)
        {
            try
            {
                if (!m_isInitialized) return (UInt32)PORTHOS2_ErrorCode.PTS2_ErrorCodes_t.PTS_NotInitialized;
                // An unknown trackID leaves null in trackData while the method still returns
                // PTS_Success, so callers must check trackData.
                trackData = m_trackDecoder.GetTrackData(trackID);
            }
            catch (Exception)
            {
                return (UInt32)PORTHOS2_ErrorCode.PTS2_ErrorCodes_t.PTS_SystemNotExpected;
            }

            return (UInt32)PORTHOS2_ErrorCode.PTS2_ErrorCodes_t.PTS_Success;
        }

        public UInt32 GetCrowdDegree(UInt32 ruleNum)
        {
            try
            {
                if (!m_isInitialized) return 0;
                // A ruleNum beyond the rule list throws and yields 0, the same result as a genuine
                // crowd degree of 0 or an uninitialized decoder.
                return m_OptInfoDecoder.GetCrowdDegree(ruleNum);
            }
            catch (Exception)
            {
                return 0;
            }
        }

        public UInt32 GetCrowdDegree(UInt32 ruleNum, ref UInt32 crowdDegree)
        {
            try
            {
                if (!m_isInitialized) return (UInt32)PORTHOS2_ErrorCode.PTS2_ErrorCodes_t.PTS_NotInitialized;
                crowdDegree = m_OptInfoDecoder.GetCrowdDegree(ruleNum);
            }
            catch (Exception)
            {
                return (UInt32)PORTHOS2_ErrorCode.PTS2_ErrorCodes_t.PTS_SystemNotExpected;
            }

            return (UInt32)PORTHOS2_ErrorCode.PTS2_ErrorCodes_t.PTS_Success;
        }

        public UInt32 GetOptionInfo(UInt32 ruleNum, ref OptionInfoData optInfo)
        {
            try
            {
                if (!m_isInitialized) return (UInt32)PORTHOS2_ErrorCode.PTS2_ErrorCodes_t.PTS_NotInitialized;
                // The caller receives a copy, so changing optInfo does not alter the decoder's
                // entry for this rule.
                optInfo = new OptionInfoData(m_OptInfoDecoder.GetOptionInfo(ruleNum));
            }
            catch (Exception)
            {
                return (UInt32)PORTHOS2_ErrorCode.PTS2_ErrorCodes_t.PTS_SystemNotExpected;
            }

            return (UInt32)PORTHOS2_ErrorCode.PTS2_ErrorCodes_t.PTS_Success;
        }
        #endregion

        #region private methods
        /// <summary>
        /// Set FOP Blob, Track, and Option Information data from data extract from a JPEG file
        /// </summary>
        /// <param name="jpegData">JPEG extracted data containing FOP blob, track, and option info including iamge and compressesd bitmap data</param>
        /// <param name="length">JPEG extracted data length</param>
        private UInt32 SetData(ref Byte[] jpegData, UInt32 length)
        {
            try
            {
                UInt32 errCode = (UInt32)PORTHOS2_ErrorCode.PTS2_ErrorCodes_t.PTS_Error;
                // The three sections lie back to back in this fixed order: blob, track, option
                // info. Each decoder reports where its section ended, and the next one starts
                // reading there.
                int jpegOffset = 0;
                int offset = 0;

                // 1. Set FOP data from JPEG data
                UInt32 fopRetVal = m_blobDecoder.SetFopData(ref jpegData, jpegOffset, out offset);
                // After a failed blob parse, the offset still counts only the bytes tallied so
                // far. The track section is then read from that position.
                jpegOffset = offset;

                // 2. Set Track data from JPEG data
                UInt32 trackRetVal = m_trackDecoder.SetTrackData(ref jpegData, jpegOffset, out offset);
                jpegOffset = offset;

                // 3. Set Option Information data from JPEG data
                UInt32 optionInfoRetVal = m_OptInfoDecoder.SetOptionInfoData(ref jpegData, jpegOffset, out offset);

                // Each decoder returns 0 on success, and all three must succeed. A truncated
                // buffer throws inside a decoder and returns PTS_SystemNotExpected.
                if (fopRetVal == 0 && trackRetVal == 0 && optionInfoRetVal == 0)
                {
                    errCode = (UInt32)PORTHOS2_ErrorCode.PTS2_ErrorCodes_t.PTS_Success;
                }

                return errCode;
            }
            catch (Exception)
            {
                return (UInt32)PORTHOS2_ErrorCode.PTS2_ErrorCodes_t.PTS_SystemNotExpected;
            }
        }

        #endregion
    }
}
