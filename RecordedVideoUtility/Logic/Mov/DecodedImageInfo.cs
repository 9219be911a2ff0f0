using System;

namespace Selnevel.RecordedVideoUtility.Logic.Mov
{
    /// <summary>
    /// Structure for handling image buffer.
    /// </summary>
    public struct DecodedImageInfo
    {
        /// <summary>
        /// Buffer.
        /// </summary>
        public IntPtr imageBuffer;

        /// <summary>
        /// Buffer size.
        /// </summary>
        public int imageSize;

        /// <summary>
        /// Width.
        /// </summary>
        public int width;

        /// <summary>
        /// Height.
        /// </summary>
        public int height;

        /// <summary>
        /// Decoding time.
        /// </summary>
        public int decodeTime;
    }
}
