using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;

namespace Selnevel.Common.Tools
{
    /// <summary>
    /// Reaches the browser that hosts the tool as an XBAP.
    /// </summary>
    public static class XbapFTHelper
    {
        /// <summary>
        /// Gets the script window object of the hosting browser.
        /// </summary>
        /// <returns>The window object, or null when the tool is not hosted by a browser.</returns>
        public static object GetHostWindow()
        {
            return BrowserInteropHelper.IsBrowserHosted ? (object)BrowserInteropHelper.HostScript : null;
        }

        /// <summary>
        /// Gets whether the tool is hosted by Internet Explorer.
        /// </summary>
        /// <returns>True when it is.</returns>
        public static bool IsBrowserTypeIE()
        {
            return BrowserInteropHelper.IsBrowserHosted;
        }

        /// <summary>
        /// Gets the DPI of the screen that shows a window.
        /// </summary>
        /// <param name="window">The window.</param>
        /// <param name="dpiX">The horizontal DPI; unchanged when the window is not shown.</param>
        /// <param name="dpiY">The vertical DPI; unchanged when the window is not shown.</param>
        public static void GetDpi(Window window, ref float dpiX, ref float dpiY)
        {
            PresentationSource source = PresentationSource.FromVisual(window);
            if (source != null && source.CompositionTarget != null)
            {
                Matrix matrix = source.CompositionTarget.TransformToDevice;
                dpiX = (float)(96.0 * matrix.M11);
                dpiY = (float)(96.0 * matrix.M22);
            }
        }
    }
}
