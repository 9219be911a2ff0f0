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
        /// Sets the element's text formatting to Ideal, the mode the tools' fonts (Ziplus) are shown in.
        /// </summary>
        /// <param name="element">The page or control.</param>
        public static void SetTextFormattingMode(FrameworkElement element)
        {
            TextOptions.SetTextFormattingMode(element, TextFormattingMode.Ideal);
        }
    }
}
