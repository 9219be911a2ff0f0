/*
 * Bootstraps the WPF application that connects to a camera. The constructor picks the UI culture
 * from the ClickOnce activation query or the registry, starts a WMI power-event watcher and
 * installs a process-wide certificate callback. Startup then either opens a message debug page or
 * builds AdminSetMan and WVHttpMan from a ConnectionData and navigates to MainPage.
 * CloseCameraServer can run on the UI thread at exit and on the watcher's thread at suspend.
 * ShowMessageAndShutdown marshals background calls onto the dispatcher and shows only the first
 * message before ApplicationShutdown closes the window.
 */
using System;
using System.Collections.Specialized;
using System.Globalization;
using System.Management;
using System.Net;
using System.Net.Security;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Web;
using System.Windows;
using System.Windows.Navigation;
using Selnevel.AdminTool.PresetFix.Properties;
using Selnevel.Common.Control;
using Selnevel.Common.NetWork;
using Selnevel.Common.NetWork.AdminSet;
using Selnevel.Common.NetWork.WVHttp;
using Selnevel.Common.Tools;
using System.Windows.Interop;
using System.Deployment.Application;

namespace Selnevel.AdminTool.PresetFix
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : System.Windows.Application
    {
        #region メンバー

        /// <summary>
        /// Set on the first ShowMessageAndShutdown call and not cleared in this class, so every
        /// later call shows nothing and does not shut down again.
        /// </summary>
        private bool isShowMessage;

        /// <summary>
        /// Holds the user's answer to the most recent certificate prompt, which is also the
        /// callback's return value.
        /// </summary>
        private bool isSSLChecked;

        /// <summary>
        /// Hash of the certificate the user last accepted; while it is null, only handshakes with
        /// no policy errors pass without a prompt.
        /// </summary>
        private String acceptedCertificateHash;

        /// <summary>
        /// True only when the activation query has a "version" key with a value; Startup then shows
        /// the deployment version and exits.
        /// </summary>
        private bool isShowVersion;

        /// <summary>
        /// Started in Application_Startup to refuse a second instance on this PC, and ended in
        /// Application_Exit.
        /// </summary>
        private ExclusiveStartControl exclusiveStartControl = new ExclusiveStartControl();

        /// <summary>
        /// Raises SystemEvents_PowerModeChanged on a thread other than the UI thread, which is why
        /// CloseCameraServer locks and ShowMessageAndShutdown may marshal.
        /// </summary>
        private ManagementEventWatcher powerModeChangedEventWatcher;

        /// <summary>
        /// Ensures that only one of the exit path and the suspend path stops, closes and nulls
        /// WVHttpMan.
        /// </summary>
        private readonly object closeCameraServerLock = new object();

        /// <summary>
        /// Loaded from the registry in the constructor, replaced by ChangeDisplayImageSize, and
        /// written back to the registry in Application_Exit.
        /// </summary>
        private System.Windows.Size displayImageSize = new System.Windows.Size();

        /// <summary>
        /// Set to true by CloseCameraServer and not reset anywhere in this class.
        /// </summary>
        public bool IsDisconnecting;

        #endregion

        #region プロパティ

        /// <summary>
        /// AdminSetManager クラスのインスタンスの取得/設定
        /// </summary>
        public AdminSetManager AdminSetMan { get; set; }

        /// <summary>
        /// WVHttpManager クラスのインスタンスの取得/設定
        /// </summary>
        public WVHttpManager WVHttpMan { get; set; }

        /// <summary>
        /// MessageBoxEx クラスのインスタンスの取得/設定
        /// </summary>
        public MessageBoxEx MsgBoxEx { get; set; }

        /// <summary>
        /// 設定を保存したかどうかの取得/設定
        /// </summary>
        public bool IsSavedSetting { get; set; }

        /// <summary>
        /// 表示画像のサイズを取得
        /// </summary>
        public System.Windows.Size DisplayImageSize
        {
            get
            {
                return displayImageSize;
            }
        }

        #endregion

        #region コンストラクタ

        public App()
        {
            if (CLRInfo.GetRuntimeMajorVersion() < 4)
            {
                LoadCRuntimeDLL.LoadDLL();
            }

            //言語設定
            //ClickOnceのパラメータから取得
            bool isDoSetCurrentUICalture = false;

            // Any exception in this block is swallowed, which leaves isDoSetCurrentUICalture and
            // isShowVersion false, so the registry fallback below runs.
            try
            {
                if (ApplicationDeployment.IsNetworkDeployed)
                {
                    // A query such as "?lang=en-US&version=1" yields lang "en-US" and a non-null
                    // version; "?lang=en-US" alone leaves isShowVersion false.
                    String tempQuery = ApplicationDeployment.CurrentDeployment.ActivationUri.Query;
                    NameValueCollection tempNameValueCol = HttpUtility.ParseQueryString(tempQuery);
                    String tempLang = tempNameValueCol.Get("lang");
                    if (!String.IsNullOrEmpty(tempLang))
                    {
                        // An unknown culture name throws here before the flag is set, so control
                        // passes to the catch and the registry language is used.
                        Thread.CurrentThread.CurrentUICulture = CultureInfo.CreateSpecificCulture(tempLang);
                        isDoSetCurrentUICalture = true;
                    }

                    // Set only inside the network-deployed branch, so Startup can read
                    // CurrentDeployment without that call failing on a local run.
                    isShowVersion = (tempNameValueCol.Get("version") != null);
                }
            }
            catch
            {
                //ローカルで実行するとここに来る。
                //特に何もしない。
            }

            // This call has no try, so an invalid culture name from the registry would make the
            // constructor throw.
            if (!isDoSetCurrentUICalture)
            {
                //ClickOnceからの起動ではなかったので、レジストリから言語設定を取得
                String tempLang = LanguageModeOnRegistry.GetLanguageData();
                if (!String.IsNullOrEmpty(tempLang))
                {
                    Thread.CurrentThread.CurrentUICulture = CultureInfo.CreateSpecificCulture(tempLang);
                }
            }

            //メッセージ表示クラスのインスタンスを生成
            this.MsgBoxEx = new MessageBoxEx();

            //スリープ関連の処理
            WqlEventQuery query = new WqlEventQuery("Win32_PowerManagementEvent");
            // Watches every Win32_PowerManagementEvent; the handler acts only on EventType 4 and
            // 7.
            this.powerModeChangedEventWatcher = new ManagementEventWatcher(query);
            this.powerModeChangedEventWatcher.EventArrived += new EventArrivedEventHandler(SystemEvents_PowerModeChanged);
            this.powerModeChangedEventWatcher.Start();

            //同時接続数優先
            ServicePointManager.DefaultConnectionLimit = 16;

            //SSLポリシーエラーコールバック登録
            ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(OnRemoteCertificateValidationCallback);

            // Starts true so that closing before any change shows no unsaved-settings warning;
            // other code must set it false.
            IsSavedSetting = true;

            // 直前の表示サイズを取得
            this.displayImageSize = DisplayStatusForVBAdminToolsOnRegistry.GetDisplayImageSize();
        }

        #endregion

        #region ウィンドウのイベント

        /// <summary>
        /// アプリケーション開始時
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            //ウィンドウサイズを縮小してもWindowsにより35%ぐらいに押し戻される対策
            WindowLayout.SetWindowOption();

            //リソースからアプリケーションタイトルを取得して MsgBoxEx クラスに設定しておく
            this.MsgBoxEx.Caption = (String)FindResource("Other_ApplicationName");

            //多重起動チェック
            if (this.exclusiveStartControl.Start())
            {
                //事前に宣言されている属性でカメラに接続する
                ConnectionData connData = new ConnectionData();

                // The CameraB type skips the host check and all manager creation, so AdminSetMan
                // and WVHttpMan stay null and CloseCameraServer does nothing for them.
                if (connData.CamType == ConnectionData.CameraType.CameraB)
                {
                    //======================================================================
                    // メッセージデバックページを表示
                    //======================================================================
                    if (MainWindow != null)
                    {
                        string[] messageCodeList;
                        string[] messageCodeNameList;

                        PresetFixMessageBox.GetMessageList(out messageCodeList, out messageCodeNameList);

                        MessageDebugPage messageDebugPage =
                            new MessageDebugPage(this.MsgBoxEx, messageCodeList, messageCodeNameList);
                        messageDebugPage.ShowMessage +=
                            new MessageDebugPage.ShowMessageDelegate(PresetFixMessageBox.ShowMessage);

                        // Assumes the main window is a NavigationWindow; any other window type
                        // would throw InvalidCastException here.
                        NavigationWindow window = (NavigationWindow)MainWindow;

                        //メッセージデバックページに遷移
                        window.NavigationService.Navigate(messageDebugPage);
                    }
                }
                else
                {
                    if (this.isShowVersion)
                    {
                        Version tempVersion = System.Deployment.Application.ApplicationDeployment.CurrentDeployment.CurrentVersion;
                        this.MsgBoxEx.Show(tempVersion.Major.ToString() + "."
                                         + tempVersion.Minor.ToString() + "."
                                         + tempVersion.Build.ToString() + "."
                                         + tempVersion.Revision.ToString()
                                         , System.Windows.MessageBoxButton.OK
                                         , System.Windows.MessageBoxImage.None);

                        // Returns at once because ApplicationShutdown only posts a close message
                        // and does not stop this method.
                        ApplicationShutdown();
                        return;
                    }

                    //ホスト名が取得できていなければ接続できないので警告を出して終了する
                    if (String.IsNullOrEmpty(connData.HostName))
                    {
                        // Both managers stay null on this path, so later null checks in
                        // CloseCameraServer skip them.
                        ShowMessageAndShutdown(PresetFixMessageBox.MessageCode.Warning_CouldNotConnect);
                    }
                    else
                    {
                        //AdminSetManager クラスのインスタンスを生成
                        AdminSetMan = new AdminSetManager(connData);

                        //WVHttpManager クラスのインスタンスを生成
                        WVHttpMan = new WVHttpManager(connData);

                        // With no main window the managers exist but no page is shown.
                        if (MainWindow != null)
                        {
                            MainPage mainPage = new MainPage();

                            String title = MsgBoxEx.Caption;
                            title += " - " + connData.HostNameForWindowTitle;
                            mainPage.WindowTitle = title;

                            NavigationWindow window = (NavigationWindow)MainWindow;

                            //リンクしたメインページに遷移
                            window.NavigationService.Navigate(mainPage);
                        }
                    }
                }
            }
            else
            {
                //多重起動された場合は警告を出して強制終了
                ShowMessageAndShutdown(PresetFixMessageBox.MessageCode.Warning_ConflictInSamePC);
            }
        }

        /// <summary>
        /// アプリケーション終了時
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Application_Exit(object sender, ExitEventArgs e)
        {
            // Saves the image size first so it is stored even if a later step fails.
            DisplayStatusForVBAdminToolsOnRegistry.SetDisplayImageSize(this.DisplayImageSize);

            // Stopping the watcher before disconnecting keeps a suspend event from starting a
            // second close during exit.
            this.powerModeChangedEventWatcher.Stop();

            //同時接続数を超えて接続エラー＆再起動オーダーになるバグ対応
            CloseCameraServer();

            //未保存の可能性がある場合は警告を表示する
            if (!IsSavedSetting)
            {
                // Exit cannot be cancelled here, so the warning only informs the user; the result
                // is ignored.
                PresetFixMessageBox.ShowMessage(this.MsgBoxEx, PresetFixMessageBox.MessageCode.Warning_CloseWithoutSaving);
            }

            //多重起動チェック解除
            this.exclusiveStartControl.End();
        }

        #endregion

        #region システムのイベント

        /// <summary>
        /// スリープイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SystemEvents_PowerModeChanged(object sender, EventArrivedEventArgs e)
        {
            // EventType is read from the WMI event and converted to an int; unlisted types are
            // ignored.
            switch (Convert.ToInt32(e.NewEvent.Properties["EventType"].Value))
            {
                // Suspend, Idle状態にはいった。
                case 4:
                    // Disconnects on suspend while the app stays open; nothing here reconnects on
                    // resume.
                    CloseCameraServer();
                    break;

                // 再起動が必要
                case 7:
                    // Called from the watcher thread, so ShowMessageAndShutdown may marshal this
                    // onto the dispatcher.
                    ShowMessageAndShutdown(PresetFixMessageBox.MessageCode.Warning_UrgedRestart);
                    break;

                default:
                    break;
            }

            return;
        }
        #endregion

        #region アプリケーションのイベント

        /// <summary>
        /// カメラサーバーを終了させる。
        /// </summary>
        private void CloseCameraServer()
        {
            // Set before disconnecting so other code reading it sees the flag while the close is
            // in progress.
            IsDisconnecting = true;

            //切断処理を実施
            if (AdminSetMan != null)
            {
                // This call is outside the lock and AdminSetMan is not nulled, so Close(true) runs
                // on every call to this method.
                AdminSetMan.Close(true);
            }

            //切断処理を実施（サスペンドと終了が重なっても、切断して null にするのは一方だけ）
            lock (this.closeCameraServerLock)
            {
                // The null check inside the lock makes a second caller find null and skip the stop
                // and close.
                if (WVHttpMan != null)
                {
                    WVHttpMan.StopGetCameraInformationStream();
                    WVHttpMan.CloseCameraServer();
                    WVHttpMan = null;
                }
            }
        }

        /// <summary>
        /// ハンドルされなかった例外
        /// ※非同期メソッドは Dispatcher.UnhandledException イベントが発生するので、ここでは捕捉できません。
        /// 　Webアクセスで非同期処理しているメソッドで例外が発生すると、ここには来ません。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Application_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            // Each branch maps the exception type to a message code; only the catch-all passes the
            // exception text to the message box.
            if (e.Exception is System.Net.WebException)
            {
                ShowMessageAndShutdown(PresetFixMessageBox.MessageCode.Error_Connection);
            }
            else if (e.Exception is OutOfMemoryException)
            {
                ShowMessageAndShutdown(PresetFixMessageBox.MessageCode.Error_OutOfMemory);
            }
            else
            {
                // The full ToString of the exception, including its stack trace, goes into the
                // message.
                ShowMessageAndShutdown(PresetFixMessageBox.MessageCode.Error_Other, e.Exception.ToString());
            }

            //致命的なエラー以外はシャットダウンして欲しくないので、処理済みとしておく
            e.Handled = true;
        }

        /// <summary>
        /// メッセージを表示してアプリケーションシャットダウン
        /// </summary>
        /// <param name="msgCode"></param>
        public void ShowMessageAndShutdown(PresetFixMessageBox.MessageCode msgCode)
        {
            // A null errorInfo selects the plain ShowMessage path in the overload below.
            ShowMessageAndShutdown(msgCode, null);
        }

        /// <summary>
        /// メッセージを表示してアプリケーションシャットダウン
        /// </summary>
        /// <param name="msgCode"></param>
        /// <param name="errorInfo"></param>
        public void ShowMessageAndShutdown(PresetFixMessageBox.MessageCode msgCode, String errorInfo)
        {
            //別スレッドの処理による除外
            if (this.Dispatcher.Thread.IsAlive &&
                !Thread.CurrentThread.Equals(this.Dispatcher.Thread) &&
                Thread.CurrentThread.IsBackground)
            {
                // Only a background thread that is not the dispatcher thread is redirected; Invoke
                // blocks it until the UI thread has shown the message.
                this.Dispatcher.Invoke(new ShowMessageAndShutdownDelegate(ShowMessageAndShutdown), msgCode, errorInfo);
                return;
            }

            // The check and set run unlocked, so the guard relies on calls arriving on the UI
            // thread.
            if (!this.isShowMessage)
            {
                this.isShowMessage = true;       //連続して表示されないようにします。

                if (MainWindow != null)
                {
                    // Disables the main window so the user cannot act while the message is shown
                    // and shutdown is pending.
                    MainWindow.IsEnabled = false;
                }

                if (errorInfo == null)
                {
                    PresetFixMessageBox.ShowMessage(this.MsgBoxEx, msgCode);
                }
                else
                {
                    PresetFixMessageBox.ShowMessageWithErrorInfo(this.MsgBoxEx, msgCode, errorInfo);
                }

                // 全てのメッセージボックスを隠す(後ろからいきなりホームページが出てくるのを防止する)
                this.MsgBoxEx.HideAll();

                // Reached only on the first call, which makes shutdown happen once.
                ApplicationShutdown();
            }
        }

        /// <summary>
        /// SSLチェックが不十分な状態では接続を許可しない
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="certificate"></param>
        /// <param name="chain"></param>
        /// <param name="sslPolicyErrors"></param>
        /// <returns></returns>
        private bool OnRemoteCertificateValidationCallback(Object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            // A null certificate gives a null hash, which can never match and is never stored.
            String certHash = (certificate != null) ? certificate.GetCertHashString() : null;

            // The hash comparison ignores case, and it passes even when policy errors exist, once
            // the user has accepted that same certificate.
            if ((sslPolicyErrors == System.Net.Security.SslPolicyErrors.None) ||
                (certHash != null && String.Equals(certHash, acceptedCertificateHash, StringComparison.OrdinalIgnoreCase)))
            {
                //エラーが無い場合、承認済みの証明書ならOK
                return true;
            }

            // Registered through ServicePointManager, so this prompt can appear for any HTTPS
            // request the process makes.
            isSSLChecked = (MessageBoxResult.Yes == PresetFixMessageBox.ShowMessage(((App)Application.Current).MsgBoxEx,
                                                               PresetFixMessageBox.MessageCode.Error_ConnectionDestinationNotSafe));
            if (isSSLChecked && certHash != null)
            {
                // Remembering the hash means later handshakes with the same certificate skip the
                // prompt; a different certificate replaces the hash only if it is accepted.
                acceptedCertificateHash = certHash;
            }
            return isSSLChecked;
        }
        #endregion

        #region メソッド

        /// <summary>
        /// 表示画像サイズの変更
        /// </summary>
        /// <param name="width">画像の幅</param>
        /// <param name="height">画像の高さ</param>
        public void ChangeDisplayImageSize(int width, int height)
        {
            // Only stored here; the value reaches the registry in Application_Exit.
            this.displayImageSize = new System.Windows.Size(width, height);
        }

        [DllImport("user32", ExactSpelling = true, CharSet = CharSet.Auto)]
        private static extern IntPtr GetAncestor(IntPtr hwnd, int flags);

        [DllImport("user32", CharSet = CharSet.Auto)]
        private static extern bool PostMessage(IntPtr hwnd, int msg, IntPtr wparam,
            IntPtr lparam);

        /// <summary>
        /// アプリケーションシャットダウン
        /// </summary>
        public void ApplicationShutdown()
        {
            //アプリケーションシャットダウン
            if (MainWindow != null)
            {
                WindowInteropHelper interopHelper = new WindowInteropHelper(MainWindow);
                // Gets the top-level window owning MainWindow's handle, so the close message goes
                // to the root window.
                IntPtr hndl = GetAncestor(interopHelper.Handle, 2);
                // The message is posted, not sent, so the close happens later through the window's
                // own message loop and its normal closing path.
                PostMessage(hndl, 16, IntPtr.Zero, IntPtr.Zero);
            }
        }

        /// <summary>
        /// MessageBoxを表示する処理を呼び出すためのデリゲート
        /// </summary>
        private delegate void ShowMessageAndShutdownDelegate(PresetFixMessageBox.MessageCode msgCode, String errorInfo);
        #endregion
    }
}
