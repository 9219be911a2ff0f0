using System;
using System.Runtime.InteropServices;

namespace Selnevel.Common.Tools
{
    /// <summary>
    /// Loads the C runtime DLL that the native DLLs need when the tool runs on CLR 2.
    /// </summary>
    public static class LoadCRuntimeDLL
    {
        /// <summary>
        /// The C runtime of the native DLLs.
        /// </summary>
        private const string C_RUNTIME_DLL = "msvcr80.dll";

        /// <summary>
        /// Loads the C runtime into the process.
        /// </summary>
        public static void LoadDLL()
        {
            LoadLibrary(C_RUNTIME_DLL);
        }

        /// <summary>
        /// Loads a DLL into the process.
        /// </summary>
        /// <param name="fileName">The DLL.</param>
        /// <returns>Its handle, or zero.</returns>
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr LoadLibrary(string fileName);
    }
}
