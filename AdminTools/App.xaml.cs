/*
 * Hosts the WPF application object that holds shared state: the message box, the display language,
 * the connection settings and a mutex-check timer. The constructor reads a deployment query flag,
 * raises the connection limit and installs a process-wide certificate callback; Startup then sends
 * the main window to a message debug page, a version-only message, or MainPage. Fatal errors go
 * through ShowMessageAndShutdown, which moves to the UI thread, shows one message and closes the
 * root window by posting WM_CLOSE. Exit clears registry-stored connection and language data and
 * stops the timer.
 */
using System;
using System.Net.Security;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Windows;
using System.Windows.Navigation;
using System.Runtime.InteropServices;
using System.Windows.Threading;
using System.Web;
using System.Collections.Specialized;
using System.Text;
using System.Resources;
using System.Threading;
using Selnevel.Common.Tools;
using Selnevel.Common.Control;
using Selnevel.Common.NetWork;
using System.Windows.Interop;
using System.Deployment.Application;

namespace Selnevel.AdminTool.AdminTools
{
    /// <summary>
    /// App.xaml の相互作用ロジック
    /// </summary>
    public partial class App : Application
    {
        /// <summary>GetAncestorでルートウィンドウを取得するフラグ</summary>
        private const int GA_ROOT = 2;

        /// <summary>ウィンドウを閉じるメッセージ</summary>
        private const int WM_CLOSE = 0x0010;

        /// <summary>
        /// GetAncestor with GA_ROOT walks from the main window's handle up to its top-level window,
        /// which then receives the posted WM_CLOSE.
        /// </summary>
        [DllImport("user32", EntryPoint = "GetAncestor", ExactSpelling = true, CharSet = CharSet.Auto)]
        private static extern IntPtr GetAncestor(IntPtr hwnd, int flags);

        [DllImport("user32", EntryPoint = "PostMessage", CharSet = CharSet.Auto)]
        private static extern bool PostMessage(IntPtr hwnd, int msg, IntPtr wparam, IntPtr lparam);

        /// <summary>メッセージボックスのオブジェクト</summary>
        public MessageBoxEx MsgBoxEx { get; set; }

        /// <summary>表示言語を維持する</summary>
        public bool IsKeepLangMode { get; set; }

        /// <summary>メッセージ表示切り替え用(2重ポスト防止のため)</summary>
        private bool isShowMessage;

        /// <summary>SSL証明書の確認結果(接続を許可した場合true)</summary>
        private bool isSSLChecked;

        /// <summary>接続を許可した証明書のハッシュ( 2重チェック防止のため)</summary>
        private string acceptedCertificateHash;

        /// <summary>表示言語</summary>
        public string DisplayCulture { get; set; }

        /// <summary>
        /// Stopped in Application_Exit.
        /// </summary>
        public DispatcherTimer CheckMutexTimer = new DispatcherTimer();
        /// <summary>
        /// 接続設定スタティック変数
        /// </summary>
        public ConnectionData ConnectData { get; set; }

        /// <summary>
        /// バージョン表示切り替え用
        /// </summary>
        private bool isShowVersion;

        /// <summary>
        /// AdminTools初期化処理
        /// </summary>
        public App()
        {
            // .Net 3.5 SP2未満の環境でC++ランタイム削除済みの場合、Cランタイムのみインストールする。
            if (CLRInfo.GetRuntimeMajorVersion() < 4)
            {
                LoadCRuntimeDLL.LoadDLL();
            }

            // Reading the activation URI can fail, so any exception is swallowed and isShowVersion
            // keeps its false default.
            try
            {
                if (System.Deployment.Application.ApplicationDeployment.IsNetworkDeployed)
                {
                    string qString = ApplicationDeployment.CurrentDeployment.ActivationUri.Query;
                    NameValueCollection queryParameters = System.Web.HttpUtility.ParseQueryString(qString);
                    // Only the presence of a version parameter matters; a value of any kind, even
                    // an empty one as in version=, turns on the version-only startup.
                    this.isShowVersion = (queryParameters.Get("version") != null);
                }
            }
            catch
            {
            }

            // The box must exist before any HTTPS request, because the certificate callback
            // installed below, which applies to every ServicePointManager-based request in the
            // process, shows its prompt through this MsgBoxEx.
            MsgBoxEx = new MessageBoxEx();
            
            // デフォルトでは、起動直後のPostに対して制限が掛かる(App.xaml.cs側か
            // MainPage.xaml.cs側で通信に時間を取られるため）ため、引き上げる。
            System.Net.ServicePointManager.DefaultConnectionLimit = 16;
            // 証明書無効状態を受入れ
            System.Net.ServicePointManager.ServerCertificateValidationCallback = new System.Net.Security.RemoteCertificateValidationCallback(OnRemoteCertificateValidationCallback);

            // 表示言語の初期化
            DisplayCulture = string.Empty;

            // 接続情報の初期化
            ConnectData = null;
            // While this stays false, Application_Exit clears the registry language data unless
            // something sets it to true first.
            this.IsKeepLangMode = false;
    
        }

        /// <summary>
        /// Application_Startup処理
        /// </summary>
        /// <param name="sender">このイベントを発生させたオブジェクト.</param>
        /// <param name="e">イベント データを格納している StartupEventArgs。</param>
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // アプリケーションがローカルファイルとして起動した場合（ブラウザから起動した場合）、
            // IsFileにtrueが設定されるため利用する
            if (System.Windows.Interop.BrowserInteropHelper.Source != null)
            {
                // When the browser-hosted source is a local file URI, isSSLChecked starts true;
                // otherwise the field keeps its false default.
                this.isSSLChecked = System.Windows.Interop.BrowserInteropHelper.Source.IsFile;
            }

            // A freshly constructed ConnectionData decides the start mode: CameraType.LiveUpdate
            // opens the message debug page, and any other type runs the normal flow.
            ConnectionData connectData = new ConnectionData();
            if (connectData.CamType == global::Selnevel.Common.NetWork.ConnectionData.CameraType.LiveUpdate)
            {
                if (this.MainWindow != null)
                {
                    
                    string[] messageList = null;
                    string[] statusMessageList = null;
                    // messageList receives the texts of every code except None; the debug page
                    // gets the box, both lists, and the int-based ShowMessage as its ShowMessage
                    // handler.
                    AdminToolsMessageBox.GetMessageList(out messageList, out statusMessageList);
                    MessageDebugPage messageDebugPage = new MessageDebugPage(this.MsgBoxEx, messageList, statusMessageList);
                    messageDebugPage.ShowMessage += new MessageDebugPage.ShowMessageDelegate(AdminToolsMessageBox.ShowMessage);
                    ((System.Windows.Navigation.NavigationWindow)this.MainWindow).NavigationService.Navigate(messageDebugPage);
                }
            }
            else
            {
                //マニフェストの呼び出しでデータの受取が行われないのでAdminToolsでバージョン情報を
                //取得する
                if (this.isShowVersion)
                {
                    MsgBoxEx.Caption = AdminToolsString.GetString("Other_ApplicationName");
                    System.Version version = System.Deployment.Application.ApplicationDeployment.CurrentDeployment.CurrentVersion;
                    MsgBoxEx.Show(version.Major.ToString() + "." + version.Minor.ToString() + "." + version.Build.ToString() + "." + version.Revision.ToString(), MessageBoxButton.OK, MessageBoxImage.None);
                    this.ApplicationShutdown();
                    return;
                }

                if (this.MainWindow != null)
                {
                    // MainWindow must be a NavigationWindow here, or the cast on the next line
                    // throws.
                    MainPage page = new MainPage();
                    ((NavigationWindow)this.MainWindow).NavigationService.Navigate(page);
                }
            }    
        }

        /// <summary>
        /// Application_Exit処理
        /// </summary>
        /// <param name="sender">このイベントを発生させたオブジェクト.</param>
        /// <param name="e">イベント データを格納している ExitEventArgs。</param>
        private void Application_Exit(object sender, ExitEventArgs e)
        {
            // ソフト終了時にレジストリから接続情報をクリアする
            this.ClearConnectionDataFromRegistry();

            // 言語切替モードが無効時にレジストリに格納される言語情報をクリアする
            if (!IsKeepLangMode && LanguageModeOnRegistry.GetLanguageData() != string.Empty)
            {
                // Language data is cleared only when keep mode is off and the registry actually
                // holds a non-empty value.
                LanguageModeOnRegistry.ClearLanguageData();
            }

            CheckMutexTimer.Stop();
        }

        /// <summary>
        /// Application_DispatcherUnhandledException処理
        /// </summary>
        /// <param name="sender">このイベントを発生させたオブジェクト.</param>
        /// <param name="e">イベント データを格納している DispatcherUnhandledExceptionEventArgs。</param>
        private void Application_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            // OutOfMemoryException gets the plain message without detail; every other exception
            // passes its full ToString text as the error detail.
            if (e.Exception is OutOfMemoryException)
            {
                ShowMessageAndShutdown(AdminToolsMessageBox.MessageCode.Error_OutOfMemory);
            }
            else
            {
                ShowMessageAndShutdown(AdminToolsMessageBox.MessageCode.Error_Other, e.Exception.ToString());
            }

            // Marking the exception handled stops WPF's default termination; shutdown instead
            // happens through the posted WM_CLOSE.
            e.Handled = true;
        }

        /// <summary>
        /// メッセージを表示してアプリケーションを落とす
        /// </summary>
        /// <param name="msgCode">表示するメッセージのコード</param>
        public void ShowMessageAndShutdown(AdminToolsMessageBox.MessageCode msgCode)
        {
            ShowMessageAndShutdown(msgCode, null);
        }

        // 別スレッドからデリゲートを使ってShowMessageAndShutdonを呼び出す場合
        // delegate メソッドが使用できないため                    
        delegate void ShowMessageAndShutdownDelegate(AdminToolsMessageBox.MessageCode msgCode, string errorInfo);

        /// <summary>
        /// メッセージを表示してアプリケーションを落とす
        /// </summary>
        /// <param name="msgCode">表示するメッセージのコード</param>
        /// <param name="errorInfo">エラー情報(nullの場合はメッセージのみ表示する)</param>
        public void ShowMessageAndShutdown(AdminToolsMessageBox.MessageCode msgCode, string errorInfo)
        {
            // 別スレッドから使用する場合、干渉しないように、呼び出しはメインスレッドで動作するように修正
            if (this.Dispatcher.Thread.IsAlive && 
                System.Threading.Thread.CurrentThread != this.Dispatcher.Thread && 
                System.Threading.Thread.CurrentThread.IsBackground == true)
            {
                // A background thread other than the UI thread blocks in Dispatcher.Invoke while
                // this method reruns on the UI thread; a foreground non-UI thread does not take
                // this branch and runs the rest on its own thread.
                this.Dispatcher.Invoke(
                    new ShowMessageAndShutdownDelegate(this.ShowMessageAndShutdown), msgCode, errorInfo);
                return;
            }

            // 2重呼び出しの場合はスルー
            if (!this.isShowMessage)
            {
                // The flag is set before the box appears and never reset, so a second call, during
                // the first message or later, shows nothing and posts no second close.
                this.isShowMessage = true;

                if (this.MainWindow != null)
                {
                    // Disabling the main window keeps the page from taking input while the fatal
                    // message is up.
                    this.MainWindow.IsEnabled = false;
                }

                if (errorInfo == null)
                {
                    AdminToolsMessageBox.ShowMessage(this.MsgBoxEx, msgCode);
                }
                else
                {
                    AdminToolsMessageBox.ShowMessageWithErrorInfo(this.MsgBoxEx, msgCode, errorInfo);
                }

                this.MsgBoxEx.HideAll();

                this.ApplicationShutdown();
            }
        }

        /// <summary>
        /// ソフトをシャットダウン.
        /// </summary>
        public void ApplicationShutdown()
        {
            if (this.MainWindow != null)
            {
                // Shutdown is requested by posting WM_CLOSE to the root ancestor of the main
                // window's handle; PostMessage returns at once, so callers keep running until the
                // message is processed. Without a main window nothing is sent.
                WindowInteropHelper helper = new WindowInteropHelper(this.MainWindow);
                IntPtr ownerHandle = GetAncestor(helper.Handle, GA_ROOT);
                PostMessage(ownerHandle, WM_CLOSE, IntPtr.Zero, IntPtr.Zero);
            }
        }

        /// <summary>
        /// SSL証明書が無効時に呼ばれる処理
        /// </summary>
        /// <param name="sender">このイベントを発生させたオブジェクト</param>
        /// <param name="certificate">証明書</param>
        /// <param name="chain">証明書チェーン</param>
        /// <param name="sslPolicyErrors">sslポリシーエラー</param>
        /// <returns>接続を許可する場合はtrue</returns>
        private bool OnRemoteCertificateValidationCallback(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            // The hash is the certificate's SHA-1 thumbprint as hex text, or null when no
            // certificate is supplied.
            string certHash = (certificate != null) ? certificate.GetCertHashString() : null;

            // SSLPolicyErrorsが発生しない場合もしくは同じ証明書で
            // OKが押された場合は何もしない
            if (sslPolicyErrors == SslPolicyErrors.None || (certHash != null && string.Equals(certHash, this.acceptedCertificateHash, StringComparison.OrdinalIgnoreCase)))
            {
                // A connection with no policy errors, or one presenting the certificate the user
                // already accepted, passes without a prompt; hashes compare case-insensitively.
                return true;
            }

            // Otherwise the Yes/No prompt decides: Yes allows this connection, while No or a None
            // result from ShowMessage rejects it, and the outcome is also kept in isSSLChecked.
            this.isSSLChecked = (MessageBoxResult.Yes == AdminToolsMessageBox.ShowMessage(((App)Application.Current).MsgBoxEx
                                     , AdminToolsMessageBox.MessageCode.Error_ConnectionDestinationNotSafe));
            if (this.isSSLChecked && certHash != null)
            {
                // Only one accepted hash is remembered; accepting a different certificate replaces
                // it, so the earlier certificate prompts again on its next failing connection.
                this.acceptedCertificateHash = certHash;
            }
            return this.isSSLChecked;
        }

        /// <summary>
        /// App変数に接続情報を設定する
        /// </summary>
        /// <param name="hostName">ホスト名</param>
        /// <param name="port">ポート番号(空の場合、デフォルト値)</param>
        /// <param name="isSSL">SSLを使って接続するか</param>
        /// <param name="userName">ユーザー名</param>
        /// <param name="password">パスワード</param>
        /// <param name="proxyUserName">プロキシのユーザー名</param>
        /// <param name="proxyPassword">プロキシのパスワード</param>
        /// <param name="camType">カメラタイプ</param>
        public void SetConnectionData(string hostName, string port, bool isSSL, string userName, string password, string proxyUserName, string proxyPassword, ConnectionData.CameraType camType)
        {
            // Each call builds a new ConnectionData that replaces the previous one; a non-empty
            // port is appended, so "host" and "8443" give "host:8443", while an empty or null port
            // leaves the host alone.
            this.ConnectData = new ConnectionData()
            {
                HostName = hostName + (string.IsNullOrEmpty(port) ? string.Empty : ":" + port),
                ConnectType = isSSL ? ConnectionData.ConnectionType.USHA_CONNECTION_SSL : ConnectionData.ConnectionType.USHA_CONNECTION_NONSSL,
                UserName = userName,
                Password = password,
                ProxyUserName = proxyUserName,
                ProxyPassword = proxyPassword,
                CamType = camType
            };
        }

        /// <summary>
        /// AppProperty(スタティック変数)に格納された接続情報をレジストリに格納する
        /// </summary>
        public void SetConnectionDataForRegistry()
        {
            if (this.ConnectData != null)
            {
                // Nothing is written while no connection data has been set.
                this.ConnectData.SetConnectionData();
            }
        }

        /// <summary>
        /// レジストリから接続情報をクリアする。
        /// </summary>
        public void ClearConnectionDataFromRegistry()
        {
            // Registry data is cleared only when IsConnectionData reports stored data; ConnectData
            // is then dropped, so a repeated call, such as the one in Application_Exit, does
            // nothing.
            if (this.ConnectData != null && this.ConnectData.IsConnectionData())
            {
                this.ConnectData.ClearConnectionData();
                this.ConnectData = null;
            }
        }
    }
}
