using System;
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
        /// Creates the application with a navigation window as its main window, gives it the launch address
        /// (the XBAP's address in the program's folder, which the tools' addresses are built from), and runs it.
        /// </summary>
        [STAThread]
        public static void Main()
        {
            var launchAddress = new Uri(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "admintools40.xbap"));
            typeof(UIElement).Assembly.GetType("MS.Internal.AppModel.SiteOfOriginContainer")
                .GetProperty("BrowserSource", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, launchAddress);
            var app = new App();
            app.InitializeComponent();
            app.MainWindow = new NavigationWindow();
            app.MainWindow.Show();
            app.Run();
        }
    }
}
