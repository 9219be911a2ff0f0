/*
 * Runs the WPF log tool's startup and shutdown, and handles unhandled exceptions and HTTPS
 * certificate checks. The constructor picks the UI culture from the deployment URL or the registry
 * and installs a process-wide certificate callback. Application_Startup then claims the
 * single-instance lock and reads ConnectionData. It either shows a debug page, shows the version,
 * or navigates to MainPage with a DownloadInfoManagement. Every error path goes through
 * ShowMessageAndShutdown, which shows at most one message and then posts a close to the top
 * window.
 */
using System;
using System.Collections.Specialized;
using System.Deployment.Application;
using System.Net;
using System.Net.Security;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Web;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Navigation;
using Selnevel.Common.NetWork;
using Selnevel.Common.Tools;
using Selnevel.Common.Control;
using MessageCode = Selnevel.AdminTool.Log.LogMessageBox.MessageCode;

namespace Selnevel.AdminTool.Log
{
	/// <summary>
	/// Interaction logic for App.xaml
	/// </summary>
	public partial class App : Application
	{

        //show error message once
        private bool isShowMessage = false;

        //SSL communication check
        private bool isSSLChecked = false;
        //hash of the certificate the user accepted
        private string acceptedCertificateHash;
        private bool isShowVersion = false;

        /// <summary>
        /// Lets ShowMessageAndShutdown re-invoke itself on the dispatcher thread through
        /// Dispatcher.Invoke.
        /// </summary>
        private delegate void ShowMessageAndShutdownDelegate(MessageCode msgCode, string errorInfo);

        [DllImport("user32", CharSet = CharSet.Auto)]
        static extern IntPtr GetAncestor(IntPtr hwnd, int flags);

        [DllImport("user32", CharSet = CharSet.Auto)]
        static extern bool PostMessage(IntPtr hwnd, int msg, IntPtr wparam, IntPtr lparam);

        /// <summary>
        /// Stays null unless Application_Startup gets past the instance, camera-type, version and
        /// host-name checks.
        /// </summary>
        public DownloadInfoManagement DownloadInfo;

        /// <summary>
        /// AdminTool's message box
        /// </summary>
        public MessageBoxEx MsgBoxEx { get; set; }

        /// <summary>
        /// The running application, typed as App
        /// </summary>
        public static new App Current { get { return (App)Application.Current; } }

        /// <summary>
        /// Holds the single-instance claim taken in Application_Startup and released in
        /// Application_Exit.
        /// </summary>
        ExclusiveStartControl exclusiveStartControl = new ExclusiveStartControl();

        /// <summary>
        /// constructor
        /// </summary>
		public App()
		{
			if (CLRInfo.GetRuntimeMajorVersion() < 4)
			{
				LoadCRuntimeDLL.LoadDLL();
			}

            // A lang value from the activation URL takes precedence; the registry is read only
            // when that did not set a culture.
            bool cultureset = false;

            try
            {
                if (ApplicationDeployment.IsNetworkDeployed)
                {
                    string urlQuery = ApplicationDeployment.CurrentDeployment.ActivationUri.Query;
                    NameValueCollection nameValueCollection = HttpUtility.ParseQueryString(urlQuery);
                    string langString = nameValueCollection.Get("lang");
                    if (!string.IsNullOrEmpty(langString))
                    {
                        // CreateSpecificCulture throws on a name it does not recognise. The empty
                        // catch then swallows it, so cultureset stays false, the registry is used
                        // instead, and the version flag below is never read.
                        Thread.CurrentThread.CurrentUICulture = (System.Globalization.CultureInfo.CreateSpecificCulture(langString));

                        cultureset = true;
                    }

                    // Only the presence of a version key matters; "?version" and "?version=x" both
                    // turn it on.
                    isShowVersion = nameValueCollection.Get("version") == null ? false : true;

                }
            }
            catch
            {
                //if exception, avoid exit
            }

            if (cultureset == false)
            {
                string language = LanguageModeOnRegistry.GetLanguageData();
                if (!string.IsNullOrEmpty(language))
                {
                    // This lookup is outside the try, so an exception from CreateSpecificCulture
                    // here leaves the constructor.
                    Thread.CurrentThread.CurrentUICulture = System.Globalization.CultureInfo.CreateSpecificCulture(language);
                }
            }

            MsgBoxEx = new MessageBoxEx();

            // Raises the per-host concurrent connection cap for ServicePoints created after this
            // point.
            ServicePointManager.DefaultConnectionLimit = 16;

            // The callback is process-wide, so it judges every HTTPS connection this application
            // opens.
            ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(OnRemoteCertificateValidationCallback);

		}

        /// <summary>
        /// Application_Startup
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            WindowLayout.SetWindowOption();

            //bellow Source have value: choose SSL.or has JUST error page see httpError page
            // (BrowserInteropHelper.Source.IsFile = false)
            if (BrowserInteropHelper.Source != null)
            {
                // With no Source this keeps its initial false.
                isSSLChecked = BrowserInteropHelper.Source.IsFile;
            }

            //in case app wait for message box
            MsgBoxEx.Caption = (string)FindResource("Other_ApplicationName");

            //check duplicate instance
            if (!exclusiveStartControl.Start(ExclusiveStartControl.AdminToolsNames.Log))
            {
                ShowMessageAndShutdown(MessageCode.Warning_LogConflictInSamePC);
                return;
            }
            // The camera type decides the path. R20 goes to the debug page and returns before the
            // version or host-name checks run.
            ConnectionData connectData = new ConnectionData();

            if (connectData.CamType == ConnectionData.CameraType.R20)
            {
                //IN the R20
                if (MainWindow != null)
                {
                    string[] messageLabel;
                    string[] messageContent;

                    LogMessageBox.GetMessageList(out messageLabel, out messageContent);
                    MessageDebugPage debugMessage = new MessageDebugPage(MsgBoxEx, messageLabel, messageContent);
                    debugMessage.ShowMessage += new MessageDebugPage.ShowMessageDelegate(LogMessageBox.ShowMessage);

                    ((NavigationWindow)MainWindow).NavigationService.Navigate(debugMessage);
                }

                return;
            }

            // This is reachable only when network deployed, because the constructor sets the flag
            // only in that branch, so CurrentDeployment is available here.
            if (isShowVersion == true)
            {
                Version version = ApplicationDeployment.CurrentDeployment.CurrentVersion;
                MsgBoxEx.Show(version.Major.ToString() + "." + version.Minor.ToString() + "." + version.Build.ToString() + "." + version.Revision.ToString(), MessageBoxButton.OK, MessageBoxImage.None);

                ApplicationShutdown();
                return;
            }

            if (string.IsNullOrEmpty(connectData.HostName))
            {
                ShowMessageAndShutdown(MessageCode.Warning_CouldNotConnect);
                return;
            }

            DownloadInfo = new DownloadInfoManagement(connectData);

            if (MainWindow != null)
            {
                MainPage mainPage = new MainPage();
                string title = MsgBoxEx.Caption;
                title += " - " + connectData.HostNameForWindowTitle;
                mainPage.WindowTitle = title;

                ((NavigationWindow)MainWindow).NavigationService.Navigate(mainPage);

            }
        }

        /// <summary>
        ///Application_Exit
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Application_Exit(object sender, ExitEventArgs e)
        {
            // Called on every exit, including after a failed Start in the duplicate-instance
            // branch.
            exclusiveStartControl.End();
        }

        /// <summary>
        /// process once matched exception
        /// --program will crash.
        /// --ShowMessage in DispatcherUnhandledException, internally call sendMessage to same windows, and then got deadlock.
        /// --In this situation, must call show message by new thread or Dispatcher
        ///  Good Example: New thread: call show message and ApplicationShutdown
        ///  Not Avaiable Example: ApplicationShutdown(); 
        ///                        New thread: call show message
        /// 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Application_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            if (e.Exception is WebException)
            {
                ShowMessageAndShutdown(MessageCode.Error_Connection);
            }
            else if (e.Exception is OutOfMemoryException)
            {
                ShowMessageAndShutdown(MessageCode.Error_OutOfMemory);
            }
            else
            {
                // Only this branch passes the full exception text, which selects
                // ShowMessageWithErrorInfo.
                ShowMessageAndShutdown(MessageCode.Error_Other, e.Exception.ToString());
            }
            // Marking the exception handled stops WPF from terminating the process, so the message
            // box and the posted close can finish.
            e.Handled = true;
        }

        /// <summary>
        /// ShowMessageAndShutdown
        /// </summary>
        /// <param name="msgCode">message code</param>
        public void ShowMessageAndShutdown(MessageCode msgCode)
        {
            ShowMessageAndShutdown(msgCode, null);
        }

        public void ShowMessageAndShutdown(MessageCode msgCode, string errorInfo)
        {
            // Only a background thread other than the dispatcher thread is marshalled, and
            // synchronously, so the caller waits until the message is dismissed. Foreground worker
            // threads fall through and show the box themselves.
            if (this.Dispatcher.Thread.IsAlive
                && Thread.CurrentThread != this.Dispatcher.Thread
                && Thread.CurrentThread.IsBackground)
            {
                this.Dispatcher.Invoke(new ShowMessageAndShutdownDelegate(ShowMessageAndShutdown), msgCode, errorInfo);
                return;
            }

            // The first call wins. Later calls, for example a second exception while the box is
            // open, return without showing anything.
            if (isShowMessage == false)
            {
                isShowMessage = true;

                if (MainWindow != null)
                {
                    // Disabling the main window keeps the user from acting on the page while the
                    // modal message is up.
                    MainWindow.IsEnabled = false;
                }

                if (errorInfo == null)
                {
                    LogMessageBox.ShowMessage(MsgBoxEx, msgCode);
                }
                else
                {
                    LogMessageBox.ShowMessageWithErrorInfo(MsgBoxEx, msgCode, errorInfo);
                }

                MsgBoxEx.HideAll();

                // Runs only after the message box returns, which matches the order the summary
                // above requires.
                ApplicationShutdown();
            }
        }

        public void ApplicationShutdown()
        {
            if (MainWindow != null)
            {
                WindowInteropHelper windows = new WindowInteropHelper(MainWindow);
                // Posts instead of sending, so the call returns at once and does not wait on the
                // window's message loop. Without a main window nothing is posted, and the
                // application keeps running.
                IntPtr hWnd = GetAncestor(windows.Handle, 2);
                PostMessage(hWnd, 16, IntPtr.Zero, IntPtr.Zero);
            }
        }

        private bool OnRemoteCertificateValidationCallback(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            string certHash = (certificate != null) ? certificate.GetCertHashString() : null;
            // The hash is compared case-insensitively against the one the user accepted, which
            // starts as null. A first connection with an untrusted certificate therefore always
            // prompts, while a later one with the same certificate passes silently.
            if (sslPolicyErrors == SslPolicyErrors.None || (certHash != null && string.Equals(certHash, acceptedCertificateHash, StringComparison.OrdinalIgnoreCase)))
            {
                return true;
            }

            // Yes accepts this connection. A null certificate is accepted only once, because no
            // hash is stored for it.
            isSSLChecked = MessageBoxResult.Yes == LogMessageBox.ShowMessage(App.Current.MsgBoxEx, MessageCode.Error_ConnectionDestinationNotSafe);
            if (isSSLChecked && certHash != null)
            {
                // Only the latest accepted certificate is remembered. If a second certificate is
                // accepted, the first one prompts again. Answering No keeps the earlier hash.
                acceptedCertificateHash = certHash;
            }
            return isSSLChecked;
        }
    }
}
