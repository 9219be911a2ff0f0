using System;

namespace Selnevel.Common.NetWork.WVData
{
    /// <summary>
    /// A file or directory of a camera directory.
    /// </summary>
    public class FileProperty
    {
        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        public string FileName { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether it is a directory.
        /// </summary>
        public bool IsDirectory { get; set; }

        /// <summary>
        /// Gets or sets the time of the last change (UTC).
        /// </summary>
        public DateTime TimeStamp { get; set; }

        /// <summary>
        /// Gets or sets the size in bytes.
        /// </summary>
        public long Size { get; set; }
    }
}
