using Microsoft.Win32;

namespace Selnevel.Common.Tools
{
    /// <summary>
    /// The display language that the launcher hands on to the tools, in the tools' own registry key.
    /// </summary>
    public static class LanguageModeOnRegistry
    {
        /// <summary>
        /// The value name.
        /// </summary>
        private const string REGISTRY_KEY_NAME = "LanguageMode";

        /// <summary>
        /// Gets the stored language.
        /// </summary>
        /// <returns>The two-letter language, or "" when none is stored.</returns>
        public static string GetLanguageData()
        {
            return RegistryControlForVBAdminTools.ReadRegistryValue(REGISTRY_KEY_NAME) as string ?? string.Empty;
        }

        /// <summary>
        /// Stores the language.
        /// </summary>
        /// <param name="lang">The two-letter language, lower case.</param>
        public static void SetLanguageData(string lang)
        {
            RegistryControlForVBAdminTools.WriteRegistryValue(REGISTRY_KEY_NAME, lang, RegistryValueKind.String);
        }

        /// <summary>
        /// Removes the stored language.
        /// </summary>
        public static void ClearLanguageData()
        {
            RegistryControlForVBAdminTools.WriteRegistryValue(REGISTRY_KEY_NAME, string.Empty, RegistryValueKind.String);
        }
    }
}
