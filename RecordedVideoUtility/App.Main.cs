using System;
using System.Windows.Navigation;

namespace Selnevel.RecordedVideoUtility
{
    /// <summary>
    /// The program's start: does the part of the browser host that ran the XBAP.
    /// </summary>
    public partial class App
    {
        /// <summary>
        /// Creates the application with a navigation window as its main window, and runs it.
        /// </summary>
        [STAThread]
        public static void Main()
        {
            // Startup navigates pages into this window and skips navigation when MainWindow is
            // null, so it is set before Run.
            var app = new App();
            app.InitializeComponent();
            app.MainWindow = new NavigationWindow();
            app.MainWindow.Show();
            app.Run();
        }
    }
}
