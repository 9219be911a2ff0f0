namespace PORTHOS2
{
    using System;
    using System.Linq;

    /// <summary>
    /// Fop extraction class
    /// </summary>
    public class FopExtractor
    {
        /// <summary>
        /// Get JPEG data extracted from a FOP JPEG file
        /// </summary>
        /// <param name="jpegData">JPEG file bytes array</param>
        /// <param name="markerNum">user data block marker number</param>
        /// <returns>A bytes array of the retrieved data from a user data block</returns>
        public static byte[] JpegExtractor(byte[] jpegData, UInt32 markerNum)
        {
            // A new extractor is created on every call, so no extractor instance is shared between
            // calls.
            JpegDataExtractor extraction = new JpegDataExtractor();
            return extraction.ExtractJpegData(jpegData, markerNum);
        }
    }
}
