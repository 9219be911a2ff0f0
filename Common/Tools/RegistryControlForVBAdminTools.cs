using Microsoft.Win32;

namespace Selnevel.Common.Tools
{
    /// <summary>
    /// Reads and writes values of the current user's registry (HKCU); without a key, of the tools' own key.
    /// </summary>
    public static class RegistryControlForVBAdminTools
    {
        /// <summary>
        /// The tools' own key under HKCU.
        /// </summary>
        public const string REGISTRY_SUB_KEY = @"SOFTWARE\Selnevel\WebView\VBAdminWeb\1.1";

        /// <summary>
        /// Reads a value of the tools' own key.
        /// </summary>
        /// <param name="name">The value name.</param>
        /// <returns>The value, or null when there is none.</returns>
        public static object ReadRegistryValue(string name)
        {
            return ReadRegistryValue(REGISTRY_SUB_KEY, name);
        }

        /// <summary>
        /// Reads a value of a key under HKCU.
        /// </summary>
        /// <param name="subKey">The key, e.g. SOFTWARE\Microsoft\Internet Explorer\TabbedBrowsing.</param>
        /// <param name="name">The value name.</param>
        /// <returns>The value, or null when there is none.</returns>
        public static object ReadRegistryValue(string subKey, string name)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(subKey))
            {
                return key == null ? null : key.GetValue(name);
            }
        }

        /// <summary>
        /// Writes a value of the tools' own key.
        /// </summary>
        /// <param name="name">The value name.</param>
        /// <param name="value">The value.</param>
        /// <param name="kind">The registry type of the value.</param>
        public static void WriteRegistryValue(string name, object value, RegistryValueKind kind)
        {
            WriteRegistryValue(REGISTRY_SUB_KEY, name, value, kind);
        }

        /// <summary>
        /// Writes a value of a key under HKCU, creating the key.
        /// </summary>
        /// <param name="subKey">The key.</param>
        /// <param name="name">The value name.</param>
        /// <param name="value">The value.</param>
        /// <param name="kind">The registry type of the value.</param>
        public static void WriteRegistryValue(string subKey, string name, object value, RegistryValueKind kind)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(subKey))
            {
                key.SetValue(name, value, kind);
            }
        }
    }
}
