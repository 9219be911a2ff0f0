/*
 * Sets the UI culture from the ClickOnce activation query or, failing that, the registry. It then
 * starts a WMI power-event watcher, prepares a cancellable worker that sends periodic Acks, and
 * installs a process-wide server-certificate callback. On startup it claims single-instance access
 * and then does one of three things: navigates the main window to a message debug page, shows the
 * deployed version, or opens MainPage with a host-specific title. The exit, suspend and disable
 * paths each cancel the Ack worker, unlock the camera communicator and save the download index.
 * ApplicationDisabled also posts a close to MainWindow's root window, and ShowMessageAndDisabled
 * uses the isShowMessage flag so that only its first call shows a message and disables.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Navigation;
using System.Threading;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Globalization;
using System.Management;
using System.Web;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Deployment.Application;
using System.Collections.Specialized;
using Selnevel.RecordedVideoUtility.Logic.Network;
using Selnevel.Common.NetWork;
using Selnevel.Common.Tools;
using Selnevel.Common.Control;
using Selnevel.RecordedVideoUtility.UI;

namespace Selnevel.RecordedVideoUtility
{
    /// 
    /// App.xaml の相互作用ロジック
    /// 
    public partial class App : Application
    {
        /// <summary>
        /// Used by ApplicationDisabled to find the root ancestor of MainWindow's native handle, so
        /// the close message goes to the top-level window rather than to an inner child.
        /// </summary>
        [DllImport("user32", CharSet = CharSet.Auto, ExactSpelling = true)]
        private static extern IntPtr GetAncestor(IntPtr hwnd, int flags);

        /// <summary>
        /// PostMessage only queues the message, so ApplicationDisabled returns without waiting for
        /// the target window to process the close.
        /// </summary>
        [DllImport("user32", CharSet = CharSet.Auto)]
        private static extern bool PostMessage(IntPtr hwnd, int msg, IntPtr wparam, IntPtr lparam);

        /// 
        /// 共通メッセージボックス
        /// 
        public MessageBoxEx MsgBoxEx { get; set; }

        /// 
        /// パワーモード監視用ウォッチャー
        /// 
        private ManagementEventWatcher powerModeChangedEventWatcher;

        /// 
        /// 定期Ack送信用バックグラウンドワーカー
        /// 
        private BackgroundWorker backgroundAckWorker;
        /// 
        /// 起動ツールの重複起動制御
        /// 
        private ExclusiveStartControl exclusiveStartControl = new ExclusiveStartControl();

        /// 
        /// trueの場合、ACK送信を行わない
        /// 
        public bool StopSendingAck;

        /// 
        /// メッセージ表示済みフラグ
        /// 
        private bool isShowMessage;

        /// 
        /// SSL証明書の確認済みフラグ
        /// true=ユーザ操作により接続する指示があった
        /// 
        private bool isSSLChecked;

        /// 
        /// ユーザが接続を許可した証明書のハッシュ
        /// 
        private string acceptedCertificateHash;

        /// 
        /// バージョンを表示するかのフラグ
        /// 
        private bool isShowVersion;

        /// 
        /// App
        /// 
        public App()
        {
            // net4.0を使用していない場合
            if (CLRInfo.GetRuntimeMajorVersion() < 4)
            {
                // メイン実装（net4.0）のロードを行う
                LoadCRuntimeDLL.LoadDLL();
            }

            // Stays false unless the activation query sets a culture, in which case the registry
            // lookup below is skipped; the URI therefore takes precedence.
            bool isUriLangSetting = false;

            // GUIで生成したURLファイルから起動された場合、
            // もしくはランチャーから起動された場合
            try
            {
                // CurrentDeployment is only valid for ClickOnce launches, so query parsing is
                // limited to network-deployed runs; otherwise isShowVersion stays false.
                if (ApplicationDeployment.IsNetworkDeployed)
                {
                    // For a query such as "?lang=ja&version=1", the parsed values give lang "ja"
                    // and a non-null version.
                    string query = ApplicationDeployment.CurrentDeployment.ActivationUri.Query;
                    NameValueCollection values = HttpUtility.ParseQueryString(query);

                    // 言語取得
                    string lang = values.Get("lang");
                    // A missing or empty lang leaves the thread's culture unchanged.
                    if (!string.IsNullOrEmpty(lang))
                    {
                        // Only the bare tag "zh" is rewritten; tags such as "zh-TW" pass through
                        // as given.
                        if (lang == "zh")
                        {
                            // .NET4.0は "zh-CN"で中国語と判断される
                            lang = "zh-CN";
                        }

                        // CreateSpecificCulture throws for an unknown name. The empty catch below
                        // absorbs that, and because isUriLangSetting is not yet true, the registry
                        // fallback still runs.
                        Thread.CurrentThread.CurrentUICulture = CultureInfo.CreateSpecificCulture(lang);
                        isUriLangSetting = true;
                    }

                    // Any value for the version key, including an empty one, sends
                    // Application_Startup into the version-display branch.
                    isShowVersion = values.Get("version") != null;
                }
            }
            catch
            {
            }

            // URLで言語の指定がない場合
            // レジストリから言語取得
            if (!isUriLangSetting)
            {
                // The registry value gets the same "zh" mapping as the URI value. Exceptions from
                // this lookup are not caught here.
                string lang = LanguageModeOnRegistry.GetLanguageData();

                if (!string.IsNullOrEmpty(lang))
                {
                    if (lang == "zh")
                    {
                        // .NET4.0は "zh-CN"で中国語と判断される
                        lang = "zh-CN";
                    }

                    // カルチャ情報を言語情報から再設定
                    Thread.CurrentThread.CurrentUICulture = CultureInfo.CreateSpecificCulture(lang);
                }
            }

            // Created in the constructor because Application_Startup sets its Caption and every
            // message path passes it to SDCardMessageBox.
            this.MsgBoxEx = new MessageBoxEx();

            // パワーモードイベントハンドラの作成
            WqlEventQuery powerEventQuery = new WqlEventQuery("Win32_PowerManagementEvent");
            // The watcher starts before Application_Startup, so power events can arrive at any
            // point afterwards. Its handler is raised on a thread other than the dispatcher
            // thread.
            this.powerModeChangedEventWatcher = new ManagementEventWatcher(powerEventQuery);
            this.powerModeChangedEventWatcher.EventArrived += new EventArrivedEventHandler(SystemEvents_PowerModeChanged);
            this.powerModeChangedEventWatcher.Start();

            // ACKスレッド実行用の設定
            this.backgroundAckWorker = new BackgroundWorker();
            // Exit, suspend and ApplicationDisabled all call CancelAsync; without cancellation
            // support those calls would throw InvalidOperationException.
            this.backgroundAckWorker.WorkerSupportsCancellation = true;
            // The worker is only wired up here; it starts running when StartAck is called.
            this.backgroundAckWorker.DoWork += new DoWorkEventHandler(backgroundAckWorker_DoWork);

            // 接続の上限を16に設定する
            ServicePointManager.DefaultConnectionLimit = 16;

            // 証明書の検証
            ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(OnRemoteCertificateValidationCallback);
        }

        /// 
        /// 
        /// アプリケーション終了
        /// 
        /// 
        /// 
        private void Application_Exit(object sender, ExitEventArgs e)
        {
            // Stops power notifications and requests Ack cancellation before unlocking the camera
            // and saving the index.
            this.powerModeChangedEventWatcher.Stop();
            this.backgroundAckWorker.CancelAsync();

            // The null-conditional calls let exit proceed when the communicator or index manager
            // has not been created.
            RiUtilityGlobal.Instance.CameraCommunicator?.Unlock();
           
            //インデックス情報保存（RecUtility終了時）
            RiUtilityGlobal.Instance.IndexMng?.SaveIndex(RiUtilityGlobal.Instance.HostDownloadFolderPath);

            // MainPage_Exit runs only when the navigated content is a MainPage; the debug page
            // gets no exit call.
            if (this.MainWindow != null)
            {
                MainPage page = this.MainWindow.Content as MainPage;
                if (page != null)
                {
                    page.MainPage_Exit();
                }
            }

            // Releases the single-instance claim last, after all other cleanup has run.
            this.exclusiveStartControl.End();

        }

        /// 
        /// 起動時イベント
        /// 
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // Called before any navigation so that window options are applied before the first
            // page is shown.
            WindowLayout.SetWindowOption();

            // Source is null when the app is not browser-hosted. A file-based source starts
            // isSSLChecked as true.
            if (BrowserInteropHelper.Source != null)
            {
                this.isSSLChecked = BrowserInteropHelper.Source.IsFile;
            }

            // The caption is taken from application resources and also serves as the window-title
            // prefix below.
            this.MsgBoxEx.Caption = (string)this.FindResource("Other_ApplicationName");

            // 起動または、ランチャからの起動
            if (this.exclusiveStartControl
                    .Start(ExclusiveStartControl.AdminToolsNames.RecordedVideoUtility))
            {
                // Initialize runs only after the exclusive start succeeds; the ConnectionData read
                // next depends on it.
                RiUtilityGlobal.Instance.Initialize();

                // The WebVersion camera type opens the message debug page instead of the main
                // page.
                if (RiUtilityGlobal.Instance.ConnectionData.CamType == ConnectionData.CameraType.WebVersion)
                {
                    //エラーメッセージデバッグページ
                    if (this.MainWindow != null)
                    {
                        // GetMessageList fills two arrays, which the debug page receives together
                        // with the message box.
                        string[] valueList, descriptionList;
                        SDCardMessageBox.GetMessageList(out valueList, out descriptionList);

                        MessageDebugPage page = new MessageDebugPage(this.MsgBoxEx, valueList, descriptionList);
                        // Messages chosen on the debug page are routed to
                        // SDCardMessageBox.ShowMessage.
                        page.ShowMessage += new MessageDebugPage.ShowMessageDelegate(SDCardMessageBox.ShowMessage);
                        (this.MainWindow as NavigationWindow).NavigationService.Navigate(page);
                    }
                }
                else if (isShowVersion)
                {
                    var version = ApplicationDeployment.CurrentDeployment.CurrentVersion;
                    MsgBoxEx.Show(version.Major.ToString() + "." + version.Minor.ToString() + "." + version.Build.ToString() + "." + version.Revision.ToString(), MessageBoxButton.OK, MessageBoxImage.None);
                    // After the version dialog is dismissed, the app disables itself and closes
                    // its window.
                    ApplicationDisabled();
                }
                else
                {
                    // Without a host name there is nothing to connect to; the return skips
                    // creating the main page.
                    if (string.IsNullOrEmpty(RiUtilityGlobal.Instance.ConnectionData.HostName))
                    {
                        ShowMessageAndDisabled(SDCardMessageBox.MessageCode.Warning_CouldNotConnect);
                        return;
                    }

                    //メイン画面
                    if (this.MainWindow != null)
                    {
                        MainPage mainPage = new MainPage();

                        //メインページにてタイトルバーに"アプリケーション名 - 機材名"と表示させる
                        string WindowTitle = this.MsgBoxEx.Caption;
                        // Produces a title such as "<caption> - <host>" from the caption and
                        // HostNameForWindowTitle.
                        WindowTitle = WindowTitle + " - " + RiUtilityGlobal.Instance.ConnectionData.HostNameForWindowTitle;
                        mainPage.WindowTitle = WindowTitle;

                        (this.MainWindow as NavigationWindow).NavigationService.Navigate(mainPage);
                    }
                }
            }
            else
            {
                // Another instance holds the claim, so Initialize is never called and the app
                // disables after warning.
                ShowMessageAndDisabled(SDCardMessageBox.MessageCode.Warning_ConflictRecUtilitySamePC);
            }

        }

        /// 
        /// 未処理例外時
        /// 
        private void Application_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            // WebException maps to a connection error and OutOfMemoryException to a memory error.
            // Any other exception passes its full ToString text as error info.
            if (e.Exception is WebException)
            {
                this.ShowMessageAndDisabled(SDCardMessageBox.MessageCode.Error_Connection);
            }
            else if (e.Exception is OutOfMemoryException)
            {
                this.ShowMessageAndDisabled(SDCardMessageBox.MessageCode.Error_OutOfMemory);
            }
            else
            {
                this.ShowMessageAndDisabled(SDCardMessageBox.MessageCode.Error_Other, e.Exception.ToString());
            }

            // Marking the exception handled stops the dispatcher from terminating the process;
            // shutdown instead goes through ApplicationDisabled.
            e.Handled = true;
        }

        /// 
        /// パワーモード変更時のイベント
        /// 
        private void SystemEvents_PowerModeChanged(object sender, EventArrivedEventArgs e)
        {
            // Reads the EventType property of the Win32_PowerManagementEvent instance.
            int powerStatus = Convert.ToInt32(e.NewEvent.Properties["EventType"].Value);

            // Event types other than the two handled below are ignored.
            switch (powerStatus)
            {
                // Suspending
                case 4:
                    // 定期ACK送信を止める
                    this.backgroundAckWorker.CancelAsync();
                    // On suspend, Acks are cancelled, the camera is unlocked and the index is
                    // saved, but the watcher keeps running so that the resume event is still
                    // received.
                    RiUtilityGlobal.Instance.CameraCommunicator?.Unlock();
                
                    //インデックス情報保存（RecUtility終了時）
                    RiUtilityGlobal.Instance.IndexMng?.SaveIndex(RiUtilityGlobal.Instance.HostDownloadFolderPath);

                    // アプリケーションを終わらせない

                    break;
                // サスペンドからの再開
                case 7:
                    //GUIにはエラーを表示して終わる。
                    ShowMessageAndDisabled(SDCardMessageBox.MessageCode.Warning_UrgedRestart);
                    // On resume, ShowMessageAndDisabled is called from the watcher thread; it
                    // marshals to the dispatcher when that thread is a background thread.
                    break;
            }
        }

        /// 
        /// 第三者証明書の検証を行う（SSL対応のみ）
        /// 
        private bool OnRemoteCertificateValidationCallback(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            // A null certificate leaves certHash null, which can never match an accepted hash and
            // is never stored.
            string certHash = (certificate != null) ? certificate.GetCertHashString() : null;

            // 検証結果に異常がない
            if (sslPolicyErrors == SslPolicyErrors.None)
            {
                // 認証成功 
                return true;
            }
            // 同じSSL証明書を確認済み
            else if (certHash != null && string.Equals(certHash, this.acceptedCertificateHash, StringComparison.OrdinalIgnoreCase))
            {
                // 認証成功
                return true;
            }

            // 認証に異常がある場合、異常の表示
            this.isSSLChecked = MessageBoxResult.Yes
                == SDCardMessageBox.ShowMessage(
                ((App)System.Windows.Application.Current).MsgBoxEx,
                    SDCardMessageBox.MessageCode.Error_ConnectionDestinationNotSafe);
            // The hash is cached only when the user answers Yes. Later validations with the same
            // certificate then return true without prompting, and the comparison ignores case.
            if (this.isSSLChecked && certHash != null)
            {
                this.acceptedCertificateHash = certHash;
            }
            // ユーザによる続行の指示があった
            return this.isSSLChecked;
        }

        /// 
        /// バックグラウンドでのACK送信制御
        /// 
        private void backgroundAckWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // The sender is the BackgroundWorker itself, whose CancellationPending flag is polled
            // below.
            BackgroundWorker worker = sender as BackgroundWorker;

            // Each cycle sleeps about 50 seconds in 1-second steps, checking for cancellation each
            // second, and then attempts one Ack.
            while (!worker.CancellationPending)
            {
                for (int i = 0; i < 50; i++)
                {
                    if (worker.CancellationPending)
                    {
                        break;
                    }

                    System.Threading.Thread.Sleep(1000);
                }

                // exmemはメイン画面で作成されるのでタイミングによってはnullになっているので注意
                WvHttpExmem exmem = RiUtilityGlobal.Instance.CameraCommunicator.Exmem;
                // StopSendingAck is public and is read on every cycle, so setting it suppresses
                // Acks without stopping the worker.
                if (exmem != null
                    && !StopSendingAck)
                {
                    exmem.Ack();
                }
            }

            // Setting e.Cancel lets the completion result report that the worker was cancelled.
            e.Cancel = worker.CancellationPending;
        }

        /// 
        /// 定期Ack送信スレッド
        /// 
        private void AckThread(object arg)
        {
            // Sends a single Ack to the WvHttpExmem passed as the argument, using the same null
            // and StopSendingAck guard as the worker loop.
            WvHttpExmem exmem = arg as WvHttpExmem;

            // exmemはメイン画面で作成されるのでタイミングによってはnullになっているので注意
            // Unlockされて終了したときもActしない
            if (exmem != null
                && !StopSendingAck)
            {
                exmem.Ack();
            }
        }

        /// 
        /// 定期Ack送信制御スレッド開始
        /// 
        public void StartAck()
        {
            // RunWorkerAsync throws if the worker is already busy, so StartAck must not be called
            // again while the loop runs. ConnectionData is available to the worker as e.Argument.
            backgroundAckWorker.RunWorkerAsync(RiUtilityGlobal.Instance.ConnectionData);
        }

        /// 
        /// アプリケーションの無効化
        /// 
        public void ApplicationDisabled()
        {
            // When called from another thread while the dispatcher thread is alive, the call
            // re-runs synchronously on the dispatcher and returns; if that thread has ended, the
            // work runs on the caller's thread.
            if (this.Dispatcher.Thread.IsAlive
                && this.Dispatcher.Thread != Thread.CurrentThread)
            {
                this.Dispatcher.Invoke(new Action(ApplicationDisabled));
                return;
            }

            //パワーモード監視停止
            if (this.powerModeChangedEventWatcher != null)
            {
                // Null checks let this method run even if construction did not complete.
                this.powerModeChangedEventWatcher.Stop();
            }

            if (this.backgroundAckWorker != null)
            {
                this.backgroundAckWorker.CancelAsync();
            }

            //lock解除
            if (RiUtilityGlobal.Instance.CameraCommunicator != null)
            {
                // Unlocks the camera before the index save and the window close, matching the exit
                // and suspend order.
                RiUtilityGlobal.Instance.CameraCommunicator.Unlock();
            }
            //インデックス情報保存（アプリケーションが無効化する前）
            if (RiUtilityGlobal.Instance.IndexMng != null)
            RiUtilityGlobal.Instance.IndexMng.SaveIndex(RiUtilityGlobal.Instance.HostDownloadFolderPath);

            // With no MainWindow nothing is closed; only the cleanup above takes effect.
            if (this.MainWindow != null)
            {
                System.Windows.Interop.WindowInteropHelper nativeWindow = new System.Windows.Interop.WindowInteropHelper(this.MainWindow);

                // Flag 2 is GA_ROOT and 0x0010 is WM_CLOSE, so the root window of MainWindow is
                // asked to close asynchronously.
                IntPtr parentWindow = GetAncestor(nativeWindow.Handle, 2);

                PostMessage(parentWindow, 0x0010, System.IntPtr.Zero, System.IntPtr.Zero);
            }
        }

        /// 
        /// メッセージを表示して、アプリケーションを無効化する。
        /// 
        /// SDメモリーカード操作共通ダイアログに表示するメッセージコード。     
        public void ShowMessageAndDisabled(SDCardMessageBox.MessageCode msgCode)
        {
            ShowMessageAndDisabled(msgCode, null);
        }

        /// 
        /// メッセージを表示して、アプリケーションを無効化する。
        /// 
        /// SDメモリーカード操作共通ダイアログに表示するメッセージコード。     
        /// エラー情報。
        public void ShowMessageAndDisabled(SDCardMessageBox.MessageCode msgCode, string errorInfo)
        {
            // Marshals only from background threads. A foreground non-dispatcher thread runs the
            // body inline.
            if (this.Dispatcher.Thread.IsAlive
                && Thread.CurrentThread != this.Dispatcher.Thread
                && Thread.CurrentThread.IsBackground)
            {
                this.Dispatcher.Invoke(new ShowMessageAndDisabledDelegate(ShowMessageAndDisabled), new object[] { msgCode, errorInfo });
                return;
            }
            // isShowMessage is never reset, so only the first call shows a message and disables; a
            // later exception or resume event does nothing.
            if (!isShowMessage)
            {
                isShowMessage = true;
                if (MsgBoxEx != null)
                {
                    if (errorInfo == null)
                    {
                        SDCardMessageBox.ShowMessage(this.MsgBoxEx, msgCode, null);
                    }
                    else
                    {
                        SDCardMessageBox.ShowMessageWithErrorInfo(this.MsgBoxEx, msgCode, errorInfo);
                    }

                    // HideAll runs after the message dialog returns, before the app is disabled.
                    this.MsgBoxEx.HideAll();
                }

                // Runs even when MsgBoxEx is null, so the app is still disabled without a dialog.
                ApplicationDisabled();
            }
        }

        /// <summary>
        /// Matches the two-argument overload so that Dispatcher.Invoke binds to it unambiguously.
        /// </summary>
        private delegate void ShowMessageAndDisabledDelegate(SDCardMessageBox.MessageCode msgCode, string errorInfo);
    }
}
