/*
 * Sets up and tears down a WPF navigation-window tool that talks to a camera server. The
 * constructor picks the UI culture from the ClickOnce query string "lang", or from the registry if
 * that is absent. It also starts a WMI power-event watcher, installs the certificate callback and
 * loads the saved display size. Application_Startup blocks a second instance, then shows the
 * message debug page, shows the deployed version and closes, or builds AdminSetManager and
 * WVHttpManager from ConnectionData and opens MainPage. Every exit path posts WM_CLOSE through
 * ApplicationShutdown, and Application_Exit then saves state, closes the camera server and
 * releases exclusive control.
 */
using System;
using System.Collections.Specialized;
using System.Deployment.Application;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Management;
using System.Threading;
using System.Web;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Navigation;
using System.Windows.Resources;
using System.Windows.Threading;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

using Selnevel.AdminTool.Mask;
using Selnevel.Common.NetWork;
using Selnevel.Common.NetWork.AdminSet;
using Selnevel.Common.NetWork.WVHttp;
using Selnevel.Common.Tools;
using Selnevel.Common.Control;

namespace Selnevel.AdminTool.Mask
{
  /// <summary>
  /// App.xaml の相互作用ロジック
  /// </summary>
  public partial class App : System.Windows.Application
  {
    /// <summary>
    /// Set by the first ShowMessageAndShutdown that shows a message and never cleared, so any later
    /// shutdown request shows nothing and does not close the window again.
    /// </summary>
    private bool isShowMessage;
    /// <summary>
    /// Startup sets this to whether the browser source is a local file, and the certificate
    /// callback overwrites it with the user's answer.
    /// </summary>
    private bool isSSLChecked;
    /// <summary>
    /// Holds only the last certificate the user accepted; accepting a different one replaces it, so
    /// the earlier certificate prompts again.
    /// </summary>
    private string acceptedCertificateHash;
    /// <summary>
    /// True when the activation query has a "version" key with any value, even an empty one;
    /// startup then only shows the version and closes.
    /// </summary>
    private bool isShowVersion;
    /// <summary>
    /// Started in the constructor and stopped in Application_Exit; its events arrive on a WMI
    /// thread, not the UI thread.
    /// </summary>
    private ManagementEventWatcher powerModeChangedEventWatcher;
    private readonly object closeCameraServerLock = new object();
    /// <summary>
    /// Set to true at the start of CloseCameraServer and never cleared here, so once disconnecting
    /// begins it stays true.
    /// </summary>
    public bool IsDisconnecting;

    public AdminSetManager AdminSetMan { get; set; }
    public WVHttpManager WVHttpMan { get; set; }
    public MessageBoxEx MsgBoxEx { get; set; }
    /// <summary>
    /// Starts true; when false at exit the close-without-saving warning is shown.
    /// </summary>
    public bool IsSavedSetting { get; set; }
    public bool IsSavedSettingOnce { get; set; }
    /// <summary>
    /// The panorama recommendation at exit needs both this and IsSavedSettingOnce to be true.
    /// </summary>
    public bool IsRegisteredPanorama { get; set; }

    /// <summary>
    /// 表示サイズ
    /// </summary>
    public Size DisplayImageSize
    {
      // Holds the registry value from the constructor or the last ChangeDisplayImageSize;
      // Application_Exit writes it back to the registry.
      get { return displayImageSize; }
    }

    private ExclusiveStartControl exclusiveStartControl = new ExclusiveStartControl();
    private Size displayImageSize = default(Size);

    public App()
    {
      // CLRのバージョンが4未満の場合 CRuntime DLL読み込みを挟む（他Windows10起動時、VS2005のランタイムが入っていないと起動できない問題を回避する）
      if (CLRInfo.GetRuntimeMajorVersion() < 4)
      {
        LoadCRuntimeDLL.LoadDLL();
      }

      // Stays false unless a ClickOnce launch supplied a non-empty "lang", in which case the
      // registry language is not read.
      bool isInstalled = false;   // インストール版で言語コードを拾えたかどうか

      try
      {
        // Any exception in this block, for example CreateSpecificCulture rejecting an unknown
        // code, is swallowed and the registry language is used instead.
        if (ApplicationDeployment.IsNetworkDeployed)
        {
          string paramaters = ApplicationDeployment.CurrentDeployment.ActivationUri.Query;
          NameValueCollection nameValueCollection = HttpUtility.ParseQueryString(paramaters);

          // 言語モードの読み込み（ClickOnceインストール版の場合はプロトコルから言語コードを取得）
          string language = nameValueCollection.Get("lang");
          if (!string.IsNullOrEmpty(language))
          {
            // A neutral code becomes a specific culture, for example "ja" gives ja-JP.
            Thread.CurrentThread.CurrentUICulture = CultureInfo.CreateSpecificCulture(language);
            isInstalled = true;
          }

          // [K20x]version=trueパラメータを保持
          isShowVersion = (nameValueCollection.Get("version") != null);
        }
      }
      catch
      {
      }

      if (!isInstalled)
      {
        string language = LanguageModeOnRegistry.GetLanguageData();
        if (!string.IsNullOrEmpty(language))
        {
          Thread.CurrentThread.CurrentUICulture = CultureInfo.CreateSpecificCulture(language);
        }
      }

      // 表示文字の設定
      MsgBoxEx = new MessageBoxEx();

      // コンピュータのシャットダウンを検知する為、プロパティをチェックするイベントを定義
      WqlEventQuery query = new WqlEventQuery("Win32_PowerManagementEvent");
      powerModeChangedEventWatcher = new ManagementEventWatcher(query);
      // The handler runs on the watcher's thread, which is why CloseCameraServer locks and
      // ShowMessageAndShutdown may marshal to the dispatcher.
      powerModeChangedEventWatcher.EventArrived += new EventArrivedEventHandler(SystemEvents_PowerModeChanged);
      powerModeChangedEventWatcher.Start();

      // 起動時に同時接続数を引き上げ(既定値を、2→16へ)
      System.Net.ServicePointManager.DefaultConnectionLimit = 16;

      // SSL無効証明書対策
      ServicePointManager.ServerCertificateValidationCallback = OnRemoteCertificateValidationCallback;

      // Defaults are set before any page exists, so pages can clear IsSavedSetting or set the
      // panorama flags later.
      IsSavedSetting = true; // default
      IsSavedSettingOnce = false;
      IsRegisteredPanorama = false;

      // 表示サイズの取得
      displayImageSize = DisplayStatusForVBAdminToolsOnRegistry.GetDisplayImageSize();
    }

    /// <summary>
    /// 起動
    /// </summary>
    private void Application_Startup(object sender, StartupEventArgs e)
    {
      // ウィンドウオプションを取得
      WindowLayout.SetWindowOption();

      // SSL認証の状態を判定する為にパスを確認
      if (BrowserInteropHelper.Source != null)
        isSSLChecked = BrowserInteropHelper.Source.IsFile;

      // メッセージボックスでキャプションを設定
      MsgBoxEx.Caption = (string)FindResource("Other_ApplicationName");

      // 多重起動を防ぐ
      // 排他制御
      if (exclusiveStartControl.Start())
      {
        // ページの作成
        ConnectionData connectionData = new ConnectionData();
        // カメラタイプがデバッグ用の場合メッセージデバッグページを起動
        if (connectionData.CamType == ConnectionData.CameraType.TypeMsgDebug)
        {
          // If there is no main window, no debug page is created and nothing is navigated to.
          if (MainWindow != null)
          {
            string[] messageCode = null;    // プルダウンの値をセットする配列(メッセージコード)
            string[] messagePriority = null;// プルダウンの値をセットする配列(メッセージ種別)
            // プルダウンの値を取得
            MaskMessageBox.GetMessageList(out messageCode,out messagePriority);
            
            // Debugページ作成
            MessageDebugPage page = new MessageDebugPage(MsgBoxEx,messageCode,messagePriority);
            // [任意のメッセージを表示] ボタン押下
            page.ShowMessage += new MessageDebugPage.ShowMessageDelegate(MaskMessageBox.ShowMessage);
            
            // 作成したページを表示
            ((NavigationWindow)MainWindow).NavigationService.Navigate(page);
          }
        }
        else
        {
          // [K20x]アプリケーションのバージョン情報を取得して表示する
          if (isShowVersion)
          {
            // アプリケーションのバージョンを取得して表示
            Version ver = ApplicationDeployment.CurrentDeployment.CurrentVersion;
            // Shows the version as Major.Minor.Build.Revision, for example 1.2.3.4.
            // CurrentDeployment is only reached here because isShowVersion is set only for a
            // network-deployed launch.
            MsgBoxEx.Show(ver.Major.ToString() + "." +
                          ver.Minor.ToString() + "." +
                          ver.Build.ToString() + "." +
                          ver.Revision.ToString(),
                          MessageBoxButton.OK,
                          MessageBoxImage.None
                          );
            
            // ウィンドウを閉じる（Application_Exitが呼ばれClientソケットのClose()が実行されサーバ側ソケットも閉じられる）
            this.ApplicationShutdown();
          }
          else
          {
          // カメラに接続できなかったら終了する
          if (String.IsNullOrEmpty(connectionData.HostName))
          {
            // The return skips creating the managers; the shutdown is only posted, so the window
            // closes after this handler returns.
            ShowMessageAndShutdown(MaskMessageBox.MessageCode.Warning_CouldNotConnect);
            return;
          }

          AdminSetMan = new AdminSetManager(connectionData);
          WVHttpMan = new WVHttpManager(connectionData);
          
          if (MainWindow != null)
          {
            MainPage page = new MainPage();
            page.Control_CommonControl_Camera.CamType = connectionData.CamType;
          
            // Pan/tilt controls are enabled only for the PTZ camera type.
            page.SetControlablePT(connectionData.CamType == ConnectionData.CameraType.TypePTZ);

            // タイトルバーに表示する文字列を生成
            string caption = MsgBoxEx.Caption;	// 製品名
            // Gives a title such as "<application name> - <host name for title>".
            caption += " - " + connectionData.HostNameForWindowTitle;
              page.WindowTitle = caption;
            ((NavigationWindow)MainWindow).NavigationService.Navigate(page);
          }
          }
        }
      }
      else
      {
        // ※Exclusiveチェック失敗時もここに来る為修正時には注意
        // PC上での複数起動をメッセージで知らせる
        ShowMessageAndShutdown(MaskMessageBox.MessageCode.Warning_ConflictInSamePC);
      }
    }

    /// <summary>
    /// 起動中のアプリケーション終了事イベント
    /// </summary>
    private void Application_Exit(object sender, ExitEventArgs e)
    {
      // ImageBox_Viewerに表示中の倍率をレジストリに保存する
      DisplayStatusForVBAdminToolsOnRegistry.SetDisplayImageSize(DisplayImageSize);

      // ショットダウンを検知する為のイベントを終了
      powerModeChangedEventWatcher.Stop();

      // カメラサーバとの接続解除
      CloseCameraServer();

      // Exit messages are shown after the camera server is closed, so they do not keep the
      // connection open.
      if (!IsSavedSetting)
      {
        MaskMessageBox.ShowMessage(MsgBoxEx, MaskMessageBox.MessageCode.Warning_CloseWithoutSaving, null);
      }
      // パノラマ位置合わせが成功し、最終設定保存が表示されていれば終了時案内メッセージを表示する
      if (IsSavedSettingOnce && IsRegisteredPanorama)
      {
        MaskMessageBox.ShowMessage(MsgBoxEx, MaskMessageBox.MessageCode.Information_RecommendCreatingPanorama, null);
      }

      // 排他制御
      exclusiveStartControl.End();
    }

    // コンピュータのシャットダウンを検知する為に処理をイベントに追加するメソッド
    private void SystemEvents_PowerModeChanged(object sender, EventArrivedEventArgs e)
    {
      // Suspend (4) closes the camera connections but keeps the application running; 7 shows the
      // restart message and shuts down; all other event types are ignored.
      switch (Convert.ToInt32(e.NewEvent.Properties["EventType"].Value))
      {
        // サスペンド
        case 4:
          CloseCameraServer();
          break;
        // シャットダウン
        case 7:
          ShowMessageAndShutdown(MaskMessageBox.MessageCode.Warning_UrgedRestart);
          break;
      }
    }

    /// <summary>
    /// カメラサーバの切断
    /// </summary>
    private void CloseCameraServer()
    {
      IsDisconnecting = true;

      if (AdminSetMan != null)
      {
        // AdminSetMan is never set to null, so Close(true) runs again on every call, for example
        // on suspend and then again at exit.
        AdminSetMan.Close(true);
      }

      // サスペンド（監視スレッド）と終了（UIスレッド）が重なっても、切断して null にするのは一方だけ
      lock (this.closeCameraServerLock)
      {
        // Only the first caller inside the lock stops the stream and closes the server; a second
        // caller finds null and does nothing.
        if (WVHttpMan != null)
        {
          WVHttpMan.StopGetCameraInformationStream();
          WVHttpMan.CloseCameraServer();
          WVHttpMan = null;
        }
      }
    }

    /// <summary>
    /// 未処理の例外をアプリケーションのシャットダウンに関わるメッセージを表示して終了
    /// </summary>
    private void Application_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
    {
      // A WebException maps to the connection error, OutOfMemoryException to the memory error, and
      // anything else shows its full text.
      if (e.Exception is System.Net.WebException)
      {
        ShowMessageAndShutdown(MaskMessageBox.MessageCode.Error_Connection);
      }
      else if (e.Exception is System.OutOfMemoryException)
      {
        ShowMessageAndShutdown(MaskMessageBox.MessageCode.Error_OutOfMemory);
      }
      else
      {
        ShowMessageAndShutdown(MaskMessageBox.MessageCode.Error_Other, e.Exception.ToString());
      }
      // Marking the exception handled stops the default crash, so the application ends through the
      // posted WM_CLOSE instead.
      e.Handled = true;
    }

    /// <summary>
    /// MessageBox.Show 実行中は、呼出し元アプリケーションの操作がブロックされてしまう
    /// この為、ユーザに見える再制御として、ウィンドウを disable する対応を施した。
    /// </summary>
    private delegate void ShowMessageAndShutdownDelegate(MaskMessageBox.MessageCode msgCode, string errorInfo);

    public void ShowMessageAndShutdown(MaskMessageBox.MessageCode msgCode)
    {
      ShowMessageAndShutdown(msgCode, null);
    }

    /// <summary>
    /// アプリケーションのシャットダウンに関わるメッセージを表示して終了
    /// </summary>
    public void ShowMessageAndShutdown(MaskMessageBox.MessageCode msgCode, string errorInfo)
    {
      // Calls from a background thread, such as the WMI watcher, are re-run synchronously on the
      // UI thread while it is alive; UI-thread calls run directly.
      if (Dispatcher.Thread.IsAlive && 
         (Thread.CurrentThread != Dispatcher.Thread) && 
         (Thread.CurrentThread.IsBackground == true))
      {
        this.Dispatcher.Invoke(new ShowMessageAndShutdownDelegate(ShowMessageAndShutdown), msgCode, errorInfo);
        return;
      }

      if (!isShowMessage)
      {
        isShowMessage = true;
        if (MainWindow != null)
        {
          // The window is disabled for the length of the modal message so the page behind it
          // cannot be used while shutdown is pending.
          MainWindow.IsEnabled = false;
        }
        if (errorInfo == null)
        {
          MaskMessageBox.ShowMessage(MsgBoxEx, msgCode, null);
        }
        else
        {
          MaskMessageBox.ShowMessageWithErrorInfo(MsgBoxEx, msgCode, errorInfo);
        }
        // Any other open message boxes are hidden before the close is posted, so only the window
        // close remains.
        MsgBoxEx.HideAll();
        this.ApplicationShutdown();
      }
    }

    [DllImport("user32", CharSet = CharSet.Auto, ExactSpelling = true)]
    private static extern IntPtr GetAncestor(IntPtr hwnd, int flags);

    [DllImport("user32", CharSet = CharSet.Auto)]
    private static extern bool PostMessage(IntPtr hwnd, int msg, IntPtr wparam, IntPtr lparam);

    public void ApplicationShutdown()
    {
      // Does nothing when there is no main window.
      if (MainWindow != null)
      {
        WindowInteropHelper wndHelper = new WindowInteropHelper(MainWindow);

        Int32 GA_ROOT = 2;
        Int32 WM_CLOSE = 0x10;

        // GA_ROOT (2) finds the top-level window that owns the main window's handle, and WM_CLOSE
        // (0x10) is posted to that window.
        IntPtr hWndRoot = GetAncestor(wndHelper.Handle, GA_ROOT);

        // PostMessage returns at once; the close and Application_Exit happen later on the UI
        // thread.
        PostMessage(hWndRoot, WM_CLOSE, IntPtr.Zero, IntPtr.Zero);
      }
    }

    private bool OnRemoteCertificateValidationCallback
      (
          Object sender,
          X509Certificate certificate,
          X509Chain chain,
          SslPolicyErrors sslPolicyErrors
      )
    {
      string certHash = (certificate != null) ? certificate.GetCertHashString() : null;
      // A certificate passes when there are no policy errors, or when its hash matches the
      // accepted one, ignoring case.
      if (SslPolicyErrors.None == sslPolicyErrors ||
          (certHash != null && String.Equals(certHash, acceptedCertificateHash, StringComparison.OrdinalIgnoreCase)))
      {
        return true;
      }
            
      // Otherwise the user is asked; only Yes accepts the certificate, and a non-null hash is
      // stored so the same certificate is not asked about again.
      isSSLChecked =
          (System.Windows.MessageBoxResult.Yes ==
          MaskMessageBox.ShowMessage((Application.Current as App).MsgBoxEx,
                  MaskMessageBox.MessageCode.Error_ConnectionDestinationNotSafe,
                  null));
      if (isSSLChecked && certHash != null)
      {
        acceptedCertificateHash = certHash;
      }
      return isSSLChecked;
    }

    /// <summary>
    /// 表示サイズの変更
    /// </summary>
    public void ChangeDisplayImageSize(int width, int height)
    {
      // The new size stays in memory until Application_Exit saves it to the registry.
      displayImageSize = new Size(width, height);
    }
  }
}
