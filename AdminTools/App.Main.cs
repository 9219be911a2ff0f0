using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Navigation;

namespace Selnevel.AdminTool.AdminTools
{
    /// <summary>
    /// The program's start: does the part of the browser host that ran the XBAP.
    /// </summary>
    public partial class App
    {
        /// <summary>
        /// The tools' programs by the name of their XBAP: the part folder beside AdminTools and the program.
        /// </summary>
        private static readonly Dictionary<string, string[]> ToolPrograms = new Dictionary<string, string[]>()
        {
            { "log", new[] { "Log", "Log.exe" } },
            { "mask", new[] { "Mask", "Mask.exe" } },
            { "presetfix", new[] { "PresetFix", "PresetFix.exe" } },
            { "record", new[] { "RecordedVideoUtility", "RecordedVideoUtility.exe" } },
        };

        /// <summary>
        /// Creates the application with a navigation window as its main window, gives it the launch address
        /// (the XBAP's address in the program's folder, which the tools' addresses are built from), and runs it.
        /// </summary>
        [STAThread]
        public static void Main()
        {
            // MainPage builds every tool address by replacing this file name in the browser
            // source, so the name must match. As a file address it counts as IsFile: no lang
            // parameter is added, and pid follows a '?'.
            var launchAddress = new Uri(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "admintools40.xbap"));
            // Sets a non-public static WPF property by reflection. If that internal type or
            // property is absent, this line throws before any window exists.
            typeof(UIElement).Assembly.GetType("MS.Internal.AppModel.SiteOfOriginContainer")
                .GetProperty("BrowserSource", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, launchAddress);
            var app = new App();
            app.InitializeComponent();
            // The window must exist and be subscribed before Run. Startup navigates it to
            // MainPage, and each page navigation passes through OpenOutside.
            app.MainWindow = new NavigationWindow();
            ((NavigationWindow)app.MainWindow).Navigating += OpenOutside;
            app.MainWindow.Show();
            app.Run();
        }

        /// <summary>
        /// Does the browser's part for an address that leaves the program (a tool's XBAP, a page): starts the
        /// tool's program built beside this one, or hands a page to the system; another XBAP opens nothing.
        /// </summary>
        /// <param name="sender">The navigation window.</param>
        /// <param name="e">The navigation.</param>
        private static void OpenOutside(object sender, NavigatingCancelEventArgs e)
        {
            // Object navigations (no Uri), relative addresses and pack addresses stay in the
            // window. Every other address is cancelled and handled here.
            if (e.Uri == null || !e.Uri.IsAbsoluteUri || e.Uri.Scheme == "pack")
            {
                return;
            }

            e.Cancel = true;
            string[] tool;
            string page = Path.GetFileNameWithoutExtension(e.Uri.LocalPath);
            try
            {
                // A trailing '40' is dropped before the lookup, e.g. '.../mask40.xbap' gives
                // 'mask'. Names not in ToolPrograms, such as panorama, fall through.
                if (ToolPrograms.TryGetValue(page.EndsWith("40") ? page.Substring(0, page.Length - 2) : page, out tool))
                {
                    // The tool's folder comes from swapping the '\AdminTools\' segment of the base
                    // directory, e.g. '...\AdminTools\' becomes '...\Mask\' for Mask.exe. Without
                    // that segment the path stays in this program's own folder.
                    Process.Start(Path.Combine(AppDomain.CurrentDomain.BaseDirectory.Replace(Path.DirectorySeparatorChar + "AdminTools" + Path.DirectorySeparatorChar, Path.DirectorySeparatorChar + tool[0] + Path.DirectorySeparatorChar), tool[1]));
                }
                else if (!e.Uri.LocalPath.EndsWith(".xbap"))
                {
                    // Non-xbap addresses go to the shell's default handler. An xbap that is not in
                    // the table opens nothing.
                    Process.Start(e.Uri.AbsoluteUri);
                }
            }
            catch (Exception exception)
            {
                // A start failure, such as a missing executable, is reported, and the navigation
                // stays cancelled.
                AdminToolsMessageBox.ShowMessageWithErrorInfo(((App)Application.Current).MsgBoxEx, AdminToolsMessageBox.MessageCode.Warning_OpenFailed, exception.Message);
            }
        }
    }
}
