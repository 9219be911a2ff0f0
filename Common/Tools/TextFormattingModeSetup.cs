using System.Windows;
using System.Windows.Media;

namespace Selnevel.Common.Tools
{
    /// <summary>
    /// Sets the text rendering of the tools' pages.
    /// </summary>
    public static class TextFormattingModeSetup
    {
        /// <summary>
        /// Renders the element's text sharp, as GDI does (WPF 4's Display mode).
        /// </summary>
        /// <param name="element">The page or control.</param>
        public static void SetTextFormattingMode(FrameworkElement element)
        {
            TextOptions.SetTextFormattingMode(element, TextFormattingMode.Display);
        }
    }
}
