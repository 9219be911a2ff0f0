using System;

namespace Selnevel.Common.Tools
{
    /// <summary>
    /// The common language runtime that runs the tool.
    /// </summary>
    public static class CLRInfo
    {
        /// <summary>
        /// Gets the major version of the runtime.
        /// </summary>
        /// <returns>The major version, e.g. 4.</returns>
        public static int GetRuntimeMajorVersion()
        {
            return Environment.Version.Major;
        }
    }
}
