using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Navigation;

namespace Selnevel.Common.Tools
{
    /// <summary>
    /// The layout of the tools' windows.
    /// </summary>
    public static class WindowLayout
    {
        /// <summary>
        /// SetWindowPos: keep the position.
        /// </summary>
        private const uint SWP_NOMOVE = 0x0002;

        /// <summary>
        /// SetWindowPos: keep the z-order.
        /// </summary>
        private const uint SWP_NOZORDER = 0x0004;

        /// <summary>
        /// Sets up the tool's main window as the browser showed the page: without the navigation bar.
        /// </summary>
        public static void SetWindowOption()
        {
            ((NavigationWindow)Application.Current.MainWindow).ShowsNavigationUI = false;
        }

        /// <summary>
        /// Sets the size of a window of another process.
        /// </summary>
        /// <param name="hWnd">The window.</param>
        /// <param name="width">The width in pixels.</param>
        /// <param name="height">The height in pixels.</param>
        public static void SetWindowSize(IntPtr hWnd, int width, int height)
        {
            SetWindowPos(hWnd, IntPtr.Zero, 0, 0, width, height, SWP_NOMOVE | SWP_NOZORDER);
        }

        /// <summary>
        /// Changes the size, position and z-order of a window.
        /// </summary>
        /// <param name="hWnd">The window.</param>
        /// <param name="hWndInsertAfter">The window to place it after.</param>
        /// <param name="x">The left.</param>
        /// <param name="y">The top.</param>
        /// <param name="cx">The width.</param>
        /// <param name="cy">The height.</param>
        /// <param name="flags">The SWP_ flags.</param>
        /// <returns>True on success.</returns>
        [DllImport("user32.dll")]
        private static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int x, int y, int cx, int cy, uint flags);
    }
}
