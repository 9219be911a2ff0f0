using System.Windows;
using Microsoft.Win32;

namespace Selnevel.Common.Tools
{
    /// <summary>
    /// The size of the tools' camera image, shared by the tools in their own registry key.
    /// </summary>
    public static class DisplayStatusForVBAdminToolsOnRegistry
    {
        /// <summary>
        /// The value name of the width.
        /// </summary>
        private const string REGISTRY_KEY_WIDTH = "DisplayImageWidth";

        /// <summary>
        /// The value name of the height.
        /// </summary>
        private const string REGISTRY_KEY_HEIGHT = "DisplayImageHeight";

        /// <summary>
        /// Gets the stored image size.
        /// </summary>
        /// <returns>The size; 480 x 270 when none is stored.</returns>
        public static Size GetDisplayImageSize()
        {
            object width = RegistryControlForVBAdminTools.ReadRegistryValue(REGISTRY_KEY_WIDTH);
            object height = RegistryControlForVBAdminTools.ReadRegistryValue(REGISTRY_KEY_HEIGHT);
            return width is int && height is int ? new Size((int)width, (int)height) : new Size(480, 270);
        }

        /// <summary>
        /// Stores the image size.
        /// </summary>
        /// <param name="size">The size.</param>
        public static void SetDisplayImageSize(Size size)
        {
            RegistryControlForVBAdminTools.WriteRegistryValue(REGISTRY_KEY_WIDTH, (int)size.Width, RegistryValueKind.DWord);
            RegistryControlForVBAdminTools.WriteRegistryValue(REGISTRY_KEY_HEIGHT, (int)size.Height, RegistryValueKind.DWord);
        }
    }
}
