/*
 * Runs the admin tool's start page. It shows a license agreement, then a login form, checks the
 * user name and, for the proxy-auth variant, the port, then asks the camera for a model flag or
 * for its pan/tilt limits to choose a menu layout with or without pan-tilt editors. The display
 * language comes first from a browser script bridge reached by reflection, then from the registry,
 * then from the OS UI culture, and is normalized to six supported codes. Login replies flow from
 * AdminSetManager callbacks into AdminGetCompleted, then either directly or through WVHttpManager
 * camera information into ConnectCompleted. The error handlers show a message, drop both manager
 * references and reopen the login form. After login a one-second App timer re-runs the cross-tool
 * conflict checks, which are combined with per-tool opening flags to enable buttons, and launch
 * buttons open editor pages through script, a queued popup-window request plus a hyperlink, or a
 * hyperlink alone.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Threading;
using System.Windows.Interop;

using Selnevel.AdminTool.AdminCommon;
using Selnevel.Common.Control;
using Selnevel.Common.NetWork;
using Selnevel.Common.NetWork.AdminSet;
using Selnevel.Common.NetWork.WVHttp;
using Selnevel.Common.Tools;
using ExclusiveStart = Selnevel.Common.Tools.ExclusiveStartControl;


namespace Selnevel.AdminTool.AdminTools
{
    /// <summary>
    /// VBシリーズ管理ツール
    /// （カメラの認証機能およびメニュー画面の制御）
    /// </summary>
    /// <remarks>
    /// 本コンポーネントにはカメラ認証機能のプロキシ認証版が含まれていない。
    /// しかし最低限のコードで関係機能が実現可能となるように、
    /// いくつかの変数やプログラムはプロキシ認証版用のコードを含んでいる。
    /// </remarks>
    public partial class MainPage : Page
    {
        /// <summary>
        /// カメラの型番状態を表す列挙体
        /// </summary>
        public enum CameraType
        {
            /// <summary>
            /// 型番取得失敗または限定対象外型番
            /// </summary>
            None = -1,

            /// <summary>
            /// VB-H41
            /// </summary>
            SelnevelVBH41 = 0,

            /// <summary>
            /// VB-H610VE
            /// </summary>
            SelnevelVBH610VE = 1,

            /// <summary>
            /// VB-H610D
            /// </summary>
            SelnevelVBH610D = 2,

            /// <summary>
            /// VB-H710F
            /// </summary>
            SelnevelVBH710F = 3
        }

        /// <summary>管理者ユーザー名</summary>
        private const string ADMINISTRATOR_USER_NAME = "root";


        /// <summary>型番取得フラグを取得するパラメーター</summary>
        private const string GET_CAMERA_MODEL_PARAM = "ra00";


        /// <summary>カメラ設定値取得・通知用データ管理クラス</summary>
        private AdminSetManager adminSetManager;

        /// <summary>HTTP通信データ管理クラス</summary>
        /// <remarks>カメラの情報管理にのみ使用する</remarks>
        private WVHttpManager wvHttpManager;

        /// <summary>管理ツール（マスク、パノラマ、利用範囲制限、プリセット、インテリジェント）を起動中かどうか</summary>
        private bool isAdminToolOpening;

        /// <summary>ログビューアを起動中かどうか</summary>
        private bool isLogOpening;

        /// <summary>レコードエディタを起動中かどうか</summary>
        private bool isRecordOpening;

        /// <summary>
        /// Win32 GetAncestor import from user32: returns the ancestor window handle of hwnd
        /// selected by the flags value.
        /// </summary>
        [DllImport("user32", EntryPoint = "GetAncestor", ExactSpelling = true, CharSet = CharSet.Auto)]
        private static extern IntPtr GetAncestor(IntPtr hwnd, int flags);

        /// <summary>利用許諾契約書確認中状態を設定</summary>
        private bool isAgreeEULA
        {
            // Set-only: the Loaded and EULA-closed handlers test the value of the assignment
            // expression itself, not a stored field. False disables the main scroll viewer and
            // collapses the login control; true re-enables the viewer and leaves the login
            // control's visibility unchanged.
            set
            {
                // 利用許諾契約書確認中状態に応じて制御する
                Control_ScrollViewer_Main.IsEnabled = value;
                if (!value)
                {
                    ((UIElement)Control_UserControl_LoginControl).Visibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>SUPPORTED_CAMERASを読み取り</summary>
        /// <value>サポートデバイスのリスト</value>
        private ReadOnlyCollection<string> SUPPORTED_CAMERAS = Array.AsReadOnly(new[] { "VB-H41", "VB-H610VE", "VB-H610D", "VB-H710F" });

        /// <summary>
        /// <see cref="Selnevel.AdminTool.AdminCommon.EULAControl"/>をインスタンス化
        /// </summary>
        private EULAControl eulaControl = new EULAControl();

        /// <summary>
        /// <see cref="System.Windows.Threading.DispatcherTimer"/>をインスタンス化
        /// </summary>
        /// <remarks>
        /// MaskEditor、PanoramaEditor、ViewrangeEditor、PresetEditor、IntelligentEditor
        /// ボタンで使用
        /// </remarks>
        private WindowSearchTimer searchWindowTimer = new WindowSearchTimer();

        /// <summary>
        /// <see cref="System.Windows.Threading.DispatcherTimer"/>をインスタンス化
        /// </summary>
        /// <remarks>
        /// LogViewer ボタンで使用
        /// </remarks>
        private WindowSearchTimer searchWindowTimerForLog = new WindowSearchTimer();

        /// <summary>
        /// <see cref="System.Windows.Threading.DispatcherTimer"/>をインスタンス化
        /// </summary>
        /// <remarks>
        /// RecordEditor ボタンで使用
        /// </remarks>
        private WindowSearchTimer searchWindowTimerForRecord = new WindowSearchTimer();

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public MainPage()
        {
            // 初期化
            this.InitializeComponent();

            // ページを表示する場所がファイルでない場合は設定ページへのリンクボタンを表示
            if ((BrowserInteropHelper.Source != null) && !BrowserInteropHelper.Source.IsFile)
            {
                // The settings link is shown only when the page is served over the web; a file
                // source, or no browser source at all, keeps the button at its initial visibility.
                Control_Button_SettingPage.Visibility = Visibility.Visible;
            }

            // 言語モードの設定
            bool IsSetLangMode = false;
            // Any failure in either bridge path, such as a missing DLL, a missing script function,
            // a COM error or a non-bool result, is swallowed by the catch below. IsSetLangMode
            // then stays false, so the registry and OS fallback runs.
            try
            {
                // On runtime 4 or later the script bridge is a separate assembly beside the entry
                // assembly. The path keeps the directory up to the last backslash and appends the
                // DLL name, e.g. dir\app.exe gives dir/JsXbapIF40.dll.
                if (CLRInfo.GetRuntimeMajorVersion() >= 4)
                {
                    Assembly entryAssembly = Assembly.GetEntryAssembly();
                    Assembly assemblyInfo = Assembly.LoadFrom(entryAssembly.Location.Substring(0, entryAssembly.Location.LastIndexOf(@"\")) + "/" + "JsXbapIF40.dll");

                    Type CallJSFunction = assemblyInfo.GetType("JsXbapIF40.CallJSFunction");
                    // InitInterface is invoked as a static method (null target) with a
                    // CallbackFromJS wrapping this page. Its boolean result says whether the
                    // script side already set the display language.
                    object result = CallJSFunction.InvokeMember("InitInterface", BindingFlags.InvokeMethod, null, null, new object[] { new CallbackFromJS(this) });
                    IsSetLangMode = (bool)result;
                }
                else
                {
                    // On the older runtime the host window is driven through late-bound COM calls
                    // on the type registered for the mhtmlfile ProgID, walking window, then
                    // document, then Script, and calling the same InitInterface on the script
                    // object.
                    object hostWindow = XbapFTHelper.GetHostWindow();   // Windowオブジェクト

                    Type t = Type.GetTypeFromProgID("mhtmlfile");
                    object document = t.InvokeMember("document", BindingFlags.GetProperty, null, hostWindow, null);	// documentオブジェクト
                    object Script = t.InvokeMember("Script", BindingFlags.GetProperty, null, document, null);	// Scriptオブジェクト

                    // CallbackFromJSオブジェクトをJavascriptに渡す （→ この関数の中で setDisplayLanguage() が呼ばれる）
                    object result = Script.GetType().InvokeMember("InitInterface", BindingFlags.InvokeMethod, null, Script, new object[] { new CallbackFromJS(this) });
                    IsSetLangMode = (bool)result;
                }
            }
            catch
            {
            }
            // Fallback order: a language saved in the registry wins; otherwise the OS UI culture's
            // two-letter code is used, e.g. a de-DE system yields "de". SetDisplayLang normalizes
            // either value.
            if (IsSetLangMode == false)
            {
                // JavaScriptから設定されていない場合
                string langData = LanguageModeOnRegistry.GetLanguageData();
                if (!string.IsNullOrEmpty(langData))
                {
                    // レジストリに登録済みならばレジストリからモードを取得する
                    SetDisplayLang(langData);
                }
                else
                {
                    // レジストリに登録されていない場合
                    // OSが持っているISO 639-1ベース2文字の言語コード
                    SetDisplayLang(System.Threading.Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName);
                }
            }

            // 利用許諾契約書画面を閉じる（OK、CANCEL）ときに発生するイベント
            eulaControl.Closed += new EULAControl.ClosedDelegate(EULAControl_Closed);
        }

        /// <summary>
        /// プロシージャ　：　Init依存のページ表示用メソッドを呼ぶ
        /// 用　途　　　　：　Initialized
        /// </summary>
        /// <remarks>
        /// 外部ブラウザを使用してページを表示する時に
        /// Init依存のメソッドを先に行うとChromeで処理が動かないため
        /// </remarks>
        private void Page_Main_Initialized(object sender, EventArgs e)
        {
            // .NET Framework 4以降の場合はdllのロードを行わない
            if (CLRInfo.GetRuntimeMajorVersion() < 4)
            {
                // 各動作環境に必要なアセンブリを探してインポートする
                LoadCRuntimeDLL.LoadDLL();
            }
        }
        /// <summary>
        /// ページ読み込み時の処理
        /// </summary>
        private void Page_Title_Main_Loaded(object sender, RoutedEventArgs e)
        {
            // 管理ツールの起動チェックをするタイマーを停止する
            if (Application.Current != null)
            {
                // Loaded can fire again when the page is shown anew. Stopping the timer and
                // removing the handler here keeps ConnectCompleted, which adds the handler on each
                // login, from stacking Tick subscriptions. ConnectData is cleared so that nothing
                // from a previous session is used before the next login.
                if (((App)Application.Current).CheckMutexTimer.IsEnabled)
                {
                    ((App)Application.Current).CheckMutexTimer.Stop();
                    ((App)Application.Current).CheckMutexTimer.Tick -= CheckMutexTimer;
                }

                // 認証情報管理クラスをクリアする
                ((App)Application.Current).ConnectData = null;
            }

            // 画像処理で使用するDispatcherTimerの初期化を行う
            searchWindowTimer.Init();
            // There are three independent timers: one shared by the five camera editor buttons,
            // one for the log viewer and one for the record editor. Control_Button_Click picks the
            // matching timer and stores its popup request in the timer's Tag before starting it.
            searchWindowTimerForLog.Init();
            searchWindowTimerForRecord.Init();

            // 管理ツールの起動状態を初期化する
            isAdminToolOpening = false;
            // The opening flags are cleared before SetEnableAdminToolButtons, so at page load the
            // button states depend only on the conflict checks.
            isLogOpening = false;
            isRecordOpening = false;

            // ボタンを有効化する
            SetEnableAdminToolButtons();

            // 利用許諾契約書確認中状態を取得する
            if (!(isAgreeEULA = eulaControl.IsAgreement))
            {
                // 未確認の場合は利用許諾契約書を表示する
                Content = eulaControl;
                // While the agreement is unaccepted, the page content is swapped for the agreement
                // control and the login is not opened. EULAControl_Closed restores
                // Control_ScrollViewer_Main and opens the login once the agreement is accepted.
                return;
            }

            // 管理ツール選択ページ表示・ログイン画面表示
            // ※管理ツール選択ページは認証が完了するまで
            // 見えない状態で表示しているが、ログイン処理はする
            Control_StackPanel_Main.Visibility = Visibility.Hidden;
            // The menu stays Hidden, so it is still laid out, until ConnectCompleted makes it
            // Visible. The login control is opened here only when the agreement was already
            // accepted.
            Control_UserControl_LoginControl.Open();
        }

        /// <summary>ログイン画面を閉じた時の処理</summary>
        /// <param name="isOK">以下に示す値</param>
        /// True:OKボタンが押された、False:Cancelボタンが押された
        /// <remarks>
        /// Cancelボタンが押された場合はログイン画面を表示し続ける
        /// OKボタンが押された場合はIPアドレス、ユーザ名、パスワードの入力チェックをする
        /// </remarks>
        private void LoginWindowClosed(bool isOK)
        {
            // Cancel does nothing, so the login form stays as it is. OK discards any manager
            // references from a previous attempt before Connect builds new ones from the form
            // fields.
            if (isOK)
            {
                // OKボタン
                RemoveConnectionInfo();
                Connect();
            }
        }

        /// <summary>
        /// 利用許諾契約書画面を閉じた時の処理
        /// </summary>
        /// <param name="isAccept">True:OKボタンが押された、False:Cancelボタンが押された</param>
        /// <remarks>
        /// Cancelボタンが押された場合は利用許諾契約書画面を表示し続ける
        /// OKボタンが押された場合は次処理に進むためにログイン画面を表示する
        /// </remarks>
        private void EULAControl_Closed(bool isAccept)
        {
            // OKを押下している場合、ログインウインドウを開く
            if (isAgreeEULA = isAccept)
            {
                // The assignment above both records the answer through the isAgreeEULA setter and
                // tests it. On cancel the setter disables the main viewer and hides the login
                // control, and the content is still switched back to the main viewer below.
                Control_UserControl_LoginControl.Open();
            }
            // 利用許諾契約書画面を閉じる
            Content = Control_ScrollViewer_Main;
        }

        /// <summary>
        /// ログイン画面から取得した値で各クラスのインスタンスを作成、データを取得する処理
        /// </summary>
        private void Connect()
        {
            // Connect validates the form, stores connection data on App, then starts the
            // model-flag request. The outcome arrives later through AdminGetCompleted or
            // AdminException, not as a return value.
            int port;

            // 管理者ユーザしかログインできないのでチェックはroot固定
            if (Control_UserControl_LoginControl.UserName.CompareTo(ADMINISTRATOR_USER_NAME) != 0)
            {
                // カメラに使用できないユーザ名で接続する場合
                this.Dispatcher.Invoke((new Action(
                delegate
                {
                    // Dispatcher.Invoke runs the message and the login reopen synchronously on the
                    // page's UI thread. Only a name that compares equal to root passes the check
                    // above; any other name, an empty one included, is rejected before any network
                    // request is made.
                    AdminToolsMessageBox.ShowMessage(((App)Application.Current).MsgBoxEx, AdminToolsMessageBox.MessageCode.Warning_CameraAuthentication);
                    Control_UserControl_LoginControl.Open(false);
                })), null);
                return;
            }
            // 以下はプロキシ認証版ユーザのチェック
            if (Control_UserControl_LoginControl.IsProxyAuthVersion)
            {
                // ポート番号が数値であるか、または規定の値の範囲内にあるかチェックする
                port = 0;
                // This check runs only for the proxy-auth variant. The port text must parse as an
                // int in 1..65535, so "8080" passes while "0", "70000" or "80a" reopen the login
                // with the not-connected warning. Other variants pass PortNumber on without this
                // check.
                if (!int.TryParse(Control_UserControl_LoginControl.PortNumber, out port) || (port < 1) || (65535 < port))
                {
                    // 数値でない場合や規定の値の範囲外の場合、エラー画面を開く
                    this.Dispatcher.Invoke((new Action(
                    delegate
                    {
                        AdminToolsMessageBox.ShowMessage(((App)Application.Current).MsgBoxEx, AdminToolsMessageBox.MessageCode.Warning_NotConnect);
                        Control_UserControl_LoginControl.Open();
                    })), null);
                    return;
                }
            }
            ((App)Application.Current).SetConnectionData(Control_UserControl_LoginControl.HostName, Control_UserControl_LoginControl.PortNumber, Control_UserControl_LoginControl.IsUseSSL, Control_UserControl_LoginControl.UserName, Control_UserControl_LoginControl.Password, Control_UserControl_LoginControl.ProxyUserName, Control_UserControl_LoginControl.ProxyPassword, ConnectionData.CameraType.SelnevelVBH41);
            // The new AdminSetManager is bound to the ConnectData stored just above. Except and
            // OpenExcept both route into AdminException, and GetCompleted routes into
            // AdminGetCompleted.
            adminSetManager = new AdminSetManager(((App)Application.Current).ConnectData, true);
            adminSetManager.GetCompleted += new AdminSetManager.AdminGetSetCompletedDelegate(AdminGetCompleted);
            adminSetManager.Except += new AdminSetManager.AdminTransactionCompletedDelegate(AdminException);
            adminSetManager.OpenExcept += new AdminSetManager.AdminTransactionCompletedDelegate(AdminException);
            // The parameter constant holds no comma, so Split yields a one-element array.
            // AdminGetCompleted later compares the joined item names against the same constant to
            // recognize this reply.
            adminSetManager.Get(GET_CAMERA_MODEL_PARAM.Split(','));
        }

        /// <summary>認証完了処理</summary>
        private void ConnectCompleted(bool isPTZ)
        {
            // 認証が完了した場合はメニューページを表示する
            if (isPTZ == true)
            {
                // H610 メニューページ
                Control_ContentControl_Panorama.Visibility = Visibility.Visible;
                // Pan-tilt layout in a two-column grid: row 0 holds Mask and Panorama, row 1
                // ViewRestrict and Preset, row 2 Intelligent and Log, and row 3 Record in column
                // 0. Panorama and ViewRestrict are made visible first because the other branch
                // collapses them.
                Control_ContentControl_ViewRestrict.Visibility = Visibility.Visible;

                Grid.SetColumn(Control_ContentControl_Mask, 0);
                Grid.SetRow(Control_ContentControl_Mask, 0);

                Grid.SetColumn(Control_ContentControl_Panorama, 1);
                Grid.SetRow(Control_ContentControl_Panorama, 0);

                Grid.SetColumn(Control_ContentControl_ViewRestrict, 0);
                Grid.SetRow(Control_ContentControl_ViewRestrict, 1);

                Grid.SetColumn(Control_ContentControl_Preset, 1);
                Grid.SetRow(Control_ContentControl_Preset, 1);

                Grid.SetColumn(Control_ContentControl_Intelligent, 0);
                Grid.SetRow(Control_ContentControl_Intelligent, 2);

                Grid.SetColumn(Control_ContentControl_Log, 1);
                Grid.SetRow(Control_ContentControl_Log, 2);

                Grid.SetColumn(Control_ContentControl_Record, 0);
                // After the layout, the connection data is stored again with the pan-tilt camera
                // type, which Control_Button_Click later tests to choose preset.xbap over
                // presetfix.xbap.
                Grid.SetRow(Control_ContentControl_Record, 3);


                ((App)Application.Current).SetConnectionData(Control_UserControl_LoginControl.HostName, Control_UserControl_LoginControl.PortNumber, Control_UserControl_LoginControl.IsUseSSL, Control_UserControl_LoginControl.UserName, Control_UserControl_LoginControl.Password, Control_UserControl_LoginControl.ProxyUserName, Control_UserControl_LoginControl.ProxyPassword, ConnectionData.CameraType.SelnevelVBH610VE);
            }
            else
            {
                // PTZ非対応 メニューページ(利用範囲設定なし)
                Control_ContentControl_Panorama.Visibility = Visibility.Collapsed;
                // Layout without pan-tilt: Panorama and ViewRestrict collapse and the remaining
                // buttons close up, with Mask and Preset in row 0, Intelligent and Log in row 1,
                // and Record in row 2. The connection data is then stored with the first model
                // type, which sends the Preset button to presetfix.xbap and can select the _Fix
                // size keys.
                Control_ContentControl_ViewRestrict.Visibility = Visibility.Collapsed;

                Grid.SetColumn(Control_ContentControl_Mask, 0);
                Grid.SetRow(Control_ContentControl_Mask, 0);

                Grid.SetColumn(Control_ContentControl_Preset, 1);
                Grid.SetRow(Control_ContentControl_Preset, 0);

                Grid.SetColumn(Control_ContentControl_Intelligent, 0);
                Grid.SetRow(Control_ContentControl_Intelligent, 1);

                Grid.SetColumn(Control_ContentControl_Log, 1);
                Grid.SetRow(Control_ContentControl_Log, 1);

                Grid.SetColumn(Control_ContentControl_Record, 0);
                Grid.SetRow(Control_ContentControl_Record, 2);


                ((App)Application.Current).SetConnectionData(Control_UserControl_LoginControl.HostName, Control_UserControl_LoginControl.PortNumber, Control_UserControl_LoginControl.IsUseSSL, Control_UserControl_LoginControl.UserName, Control_UserControl_LoginControl.Password, Control_UserControl_LoginControl.ProxyUserName, Control_UserControl_LoginControl.ProxyPassword, ConnectionData.CameraType.SelnevelVBH41);
            }

            // レジストリ登録
            ((App)Application.Current).SetConnectionDataForRegistry();

            // construct HostName for WindowTitle from rule
            object hostWindow = XbapFTHelper.GetHostWindow();   // Windowオブジェクト
            //   JavaScriptから setTitle() を呼ぶ
            try
            {
                // focus() しても他のウインドウに呼び出し元が隠れてしまう場合があるので、改めて JavaScript から表示する
                if (CLRInfo.GetRuntimeMajorVersion() >= 4)
                {
                    // Asks the hosting page's script to set the browser title from host, port and
                    // SSL flag, through the same two bridges the constructor uses. If either
                    // bridge throws, the catch sets the page's own WindowTitle from the
                    // application name and HostNameForWindowTitle instead.
                    Assembly entryAssembly = Assembly.GetEntryAssembly();
                    Assembly assemblyInfo = Assembly.LoadFrom(entryAssembly.Location.Substring(0, entryAssembly.Location.LastIndexOf(@"\")) + "/" + "JsXbapIF40.dll");

                    Type CallJSFunction = assemblyInfo.GetType("JsXbapIF40.CallJSFunction");
                    CallJSFunction.InvokeMember("SetWindowTitle", BindingFlags.InvokeMethod, null, null, new object[] { true, Control_UserControl_LoginControl.HostName, Control_UserControl_LoginControl.PortNumber, Control_UserControl_LoginControl.IsUseSSL });
                }
                else
                {
                    Type t = Type.GetTypeFromProgID("mhtmlfile");
                    object document = t.InvokeMember("document", BindingFlags.GetProperty, null, hostWindow, null);	// documentオブジェクト
                    object Script = t.InvokeMember("Script", BindingFlags.GetProperty, null, document, null);	// Scriptオブジェクト

                    Script.GetType().InvokeMember("setWindowTitle", BindingFlags.InvokeMethod, null, Script, new object[] { true, Control_UserControl_LoginControl.HostName, Control_UserControl_LoginControl.PortNumber, Control_UserControl_LoginControl.IsUseSSL });
                }
            }
            catch
            {
                // ブラウザが使用できない場合
                WindowTitle = AdminToolsString.GetString("Other_ApplicationName") + " - " + (((App)Application.Current).ConnectData.HostNameForWindowTitle);
            }

            // ボタンを有効化する
            SetEnableAdminToolButtons();

            // 管理ツールの起動排他制御用タイマーを開始する（1秒間隔）
            ((App)Application.Current).CheckMutexTimer.Interval = TimeSpan.FromMilliseconds(1000);
            ((App)Application.Current).CheckMutexTimer.Tick += new EventHandler(CheckMutexTimer);
            ((App)Application.Current).CheckMutexTimer.Start();

            // カメラ認証が完了した為、メニューページを表示する
            Control_StackPanel_Main.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Handles the reply to the model-flag request. A non-OK code goes straight to
        /// AdminException and returns before the try, so the finally block below never shows a
        /// second message for it.
        /// </summary>
        private void AdminGetCompleted(AdminSetManager.Code code, string[] items, string[] values)
        {
            // HTTPレスポンスが正しく返却されていない場合は処理を行わない
            if (code != AdminSetManager.Code.OK)
            {
                AdminException(code);
                return;
            }

            // Inside the try, code stays OK unless the catch replaces it, so the finally block
            // shows its error message only when handling this reply threw.
            try
            {
                // 以下はプロキシ認証版ユーザのチェック
                if (Control_UserControl_LoginControl.IsProxyAuthVersion)
                {
                    // Only a reply whose item names join to exactly the model-flag parameter is
                    // handled. Any other reply, or a null first value, ends here with no message,
                    // no layout and no login reopen.
                    string joinStr = string.Join(",", items);
                    if (joinStr.CompareTo(GET_CAMERA_MODEL_PARAM) == 0)
                    {

                        if (values[0] != null)
                        {
                            // Linear search for the reported model string in SUPPORTED_CAMERAS.
                            // The loop stops at the first equal entry, and indexSupported equal to
                            // Count means no match. Both halves of the condition reduce to
                            // values[0] being equal to the entry at that index.
                            int indexSupported = 0;
                            for (; indexSupported < SUPPORTED_CAMERAS.Count; indexSupported++)
                            {
                                if (((indexSupported == 0) && (values[0] == SUPPORTED_CAMERAS[indexSupported]) ||
                                     (indexSupported != 0) && (values[0] == SUPPORTED_CAMERAS[indexSupported])))
                                {
                                    break;
                                }
                            }
                            // Unsupported model: shows a warning, drops the managers and reopens
                            // the login form.
                            if (indexSupported == SUPPORTED_CAMERAS.Count)
                            {
                                this.Dispatcher.Invoke((new Action(
                                delegate
                                {
                                    AdminToolsMessageBox.ShowMessage(((App)Application.Current).MsgBoxEx, AdminToolsMessageBox.MessageCode.Warning_NotSupport);
                                    RemoveConnectionInfo();
                                    Control_UserControl_LoginControl.Open();
                                })), null);
                                return;
                            }
                            else if ((indexSupported == 0) && (values[0] == SUPPORTED_CAMERAS[indexSupported]))
                            {
                                ConnectCompleted(true);
                            }
                            else
                            {
                                ConnectCompleted(false);
                            }
                        }
                    }
                }
                else
                {
                    // WVHttpManagerクラスをインスタンス化する
                    wvHttpManager = new WVHttpManager(((App)Application.Current).ConnectData, true);
                    wvHttpManager.GetCameraInformationCompleted += CameraInformationCompletedForPTZ;
                    wvHttpManager.GetCameraInformationExcept += CameraInformationExcept;

                    // カメラ情報を取得（すべて取得）
                    wvHttpManager.StartGetCameraInformation(null, CameraInformation.CameraInformationType.CameraInformations, -1);
                }
            }
            catch
            {
                // 例外発生時はエラーとして扱う
                code = AdminSetManager.Code.UNKNOWN_ERROR;
            }
            finally
            {
                // エラー処理
                if (code != AdminSetManager.Code.OK)
                {
                    // Every exception raised while handling the reply maps to the generic
                    // load-settings error, whatever its cause, and the login form reopens with
                    // default arguments.
                    AdminToolsMessageBox.MessageCode msgCode = AdminToolsMessageBox.MessageCode.Error_LoadSettings;
                    // エラーメッセージを表示する
                    this.Dispatcher.Invoke((new Action(
                        delegate
                        {
                            AdminToolsMessageBox.ShowMessage(((App)Application.Current).MsgBoxEx, msgCode);
                            RemoveConnectionInfo();
                            Control_UserControl_LoginControl.Open();
                        })), null);
                }
            }
        }

        /// <summary>
        /// カメラ情報取得完了時イベント情報を元に処理を行う
        /// </summary>
        /// <param name="cameraInfo">カメラから得られる情報を集約するクラスの参照</param>
        private void CameraInformationCompletedForPTZ(CameraInformation cameraInfo)
        {
            // パン方向の最大の可動範囲とチルト方向の最大の可動範囲を取得する。
            string[] items = new string[] { "c.1.pan.limit.max", "c.1.tilt.limit.max" };
            // Both limits are requested as int, so the non-null entries in the result are boxed
            // ints, which the (int) casts below unbox.
            Type[] type = new Type[] { typeof(int), typeof(int) };

            CameraInformation.CameraOperator[] cameraOperator;
            // cameraOperator is an out value that is not used further here. A null array means the
            // values were not obtained; the method then ends with the menu still hidden and no
            // message shown.
            object[] cameraInformationArray = cameraInfo.GetLastCameraInformationArray(items, type, out cameraOperator);

            // リソースの取得が成功している場合
            if (cameraInformationArray != null)
            {
                // 角度設定フラグ
                bool hasTiltSetting = false;
                bool hasPanSetting = false;

                // A limit counts only when it is present and non-zero, and both must count for the
                // pan-tilt layout. E.g. pan 170 and tilt 90 give true, while tilt 0 or a missing
                // tilt entry gives the layout without pan-tilt.
                if (cameraInformationArray[0] != null)
                {
                    if ((int)cameraInformationArray[0] != 0)
                    {
                        hasPanSetting = true;
                    }
                }
                if (cameraInformationArray[1] != null)
                {
                    if ((int)cameraInformationArray[1] != 0)
                    {
                        hasTiltSetting = true;
                    }
                }

                if (hasTiltSetting && hasPanSetting)
                {
                    // パン・チルトの可動範囲を取得できる場合
                    ConnectCompleted(true);
                }
                else
                {
                    // パン・チルトの可動範囲を取得できない場合
                    ConnectCompleted(false);
                }
            }
        }

        /// <summary>
        /// 送受信時に発生したエラーの通知を受ける処理
        /// </summary>
        /// <param name="code">エラーコード</param>
        private void AdminException(AdminSetManager.Code code)
        {
            // Maps the code to a message: camera authentication failure and missing admin
            // privilege get their own messages, and every other non-OK code falls back to the
            // not-connected warning. Nothing happens for OK, or when no Application exists.
            bool isErrorCameraAuthentication = false;

            if ((Application.Current != null) && (code != AdminSetManager.Code.OK))
            {
                AdminToolsMessageBox.MessageCode msgCode = AdminToolsMessageBox.MessageCode.Warning_NotConnect;
                switch (code)
                {
                    // 認証失敗（カメラ認証失敗）
                    case AdminSetManager.Code.ERR_UNAUTHORIZED_2:
                        msgCode = AdminToolsMessageBox.MessageCode.Warning_CameraAuthentication;
                        // Only the camera-authentication case reopens the login with Open(false);
                        // the privilege case and all other codes use the default Open().
                        isErrorCameraAuthentication = true;
                        break;

                    // 認証失敗（管理者権限が無い）
                    case AdminSetManager.Code.ERR_INSUFFICIENT_PRIVILEGE:
                        msgCode = AdminToolsMessageBox.MessageCode.Warning_InsifficientPrivilege;
                        break;
                }

                // 接続情報を削除する
                this.Dispatcher.Invoke((new Action(
                delegate
                {
                    // Runs on the page dispatcher with Invoke, which blocks the caller until the
                    // delegate has run. The manager references are dropped before the form
                    // reopens.
                    AdminToolsMessageBox.ShowMessage(((App)Application.Current).MsgBoxEx, msgCode);
                    RemoveConnectionInfo();
                    if (isErrorCameraAuthentication)
                    {
                        Control_UserControl_LoginControl.Open(false);
                    }
                    else
                    {
                        Control_UserControl_LoginControl.Open();
                    }
                })), null);

            }
        }

        /// <summary>
        /// カメラ情報取得失敗時イベント情報を元に処理を行う
        /// </summary>
        /// <param name="exception">カメラ情報取得失敗時イベント情報</param>
        private void CameraInformationExcept(Exception exception)
        {
            // This default message is kept when the exception is not a WebException, carries no
            // HTTP response, or has an HTTP status that is not mapped below.
            AdminToolsMessageBox.MessageCode msgCode = AdminToolsMessageBox.MessageCode.Warning_NotConnect;

            // cameraInformation.xml を取得した時のみの判定
            bool isErrorCameraAuthentication = false;

            WebException webExc = exception as WebException;
            if (webExc != null)
            {
                HttpWebResponse webRes = webExc.Response as HttpWebResponse;
                if (webRes != null)
                {
                    // Status mapping: 401 and 407 count as camera authentication failure, and 403
                    // counts as missing privilege. Any other HTTP status is examined through the
                    // exception's message text instead.
                    switch (webRes.StatusCode)
                    {
                        // 認証失敗（カメラ認証失敗）
                        case HttpStatusCode.Unauthorized:
                        case HttpStatusCode.ProxyAuthenticationRequired:
                            msgCode = AdminToolsMessageBox.MessageCode.Warning_CameraAuthentication;
                            isErrorCameraAuthentication = true;
                            break;

                        // 認証失敗（管理者権限が無い）
                        case HttpStatusCode.Forbidden:
                            msgCode = AdminToolsMessageBox.MessageCode.Warning_InsifficientPrivilege;
                            break;
                        default:
                            {
                                // Only messages that start with the 17-character status prefix are
                                // parsed. Substring(17, 3) takes the three characters right after
                                // that prefix, so a message that continues with 507 yields "507",
                                // the only code mapped here, to the privilege message.
                                if (exception.Message.StartsWith("Livescope-Status:"))
                                {
                                    string getSubs = exception.Message.Substring(17, 3);
                                    switch (getSubs)
                                    {
                                        // 最大接続数オーバー
                                        case "507":
                                            msgCode = AdminToolsMessageBox.MessageCode.Warning_InsifficientPrivilege;
                                            break;
                                    }
                                }
                                break;
                            }
                    }
                }
            }


            // The message and the login reopen happen only when an Application exists; as in
            // AdminException, the manager references are dropped first.
            if (Application.Current != null)
            {
                // カメラ認証失敗時は接続情報を削除する
                this.Dispatcher.Invoke((new Action(
                delegate
                {
                    AdminToolsMessageBox.ShowMessage(((App)Application.Current).MsgBoxEx, msgCode);
                    RemoveConnectionInfo();
                    if (isErrorCameraAuthentication)
                    {
                        Control_UserControl_LoginControl.Open(false);
                    }
                    else
                    {
                        Control_UserControl_LoginControl.Open();
                    }
                })), null);
            }
        }

        /// <summary>
        /// AdminSetManager,WVHttpManager から取得した情報の削除を行う処理
        /// </summary>
        /// <remarks>
        /// 現在の調べられる範囲の中ではApp.ConnectDataを削除しなくても新しい値が取得でき、
        /// 認証情報ウィンドウに値がブランクで表示される事はない
        /// </remarks>
        private void RemoveConnectionInfo()
        {
            // 管理情報取得・設定クラスの削除
            if (adminSetManager != null)
            {
                // Only the two references held by this page are cleared; App.ConnectData is not
                // touched here. On the next attempt Connect assigns a new AdminSetManager, and
                // AdminGetCompleted a new WVHttpManager.
                adminSetManager = null;
            }

            // カメラ情報管理クラスの削除
            if (wvHttpManager != null)
            {
                wvHttpManager = null;
            }
        }

        /// <summary>
        /// ２重起動防止タイマー
        /// 一定間隔でツールの起動が出来るかをチェックする
        /// </summary>
        private void CheckMutexTimer(object sender, EventArgs e)
        {
            // ボタンを有効化する
            SetEnableAdminToolButtons();
        }

        /// <summary>
        /// 引数に与えられたツールがそれ以外のツールと競合するか調べる処理
        /// </summary>
        /// <param name="tool">調べたいツールの区分</param>
        /// <returns>True:競合していない、False:競合している</returns>
        private bool isCreateAdminToolsMutex(ExclusiveStart.AdminToolsNames tool)
        {
            // A new ExclusiveStart is created for each check, and its CheckConflict result is
            // returned unchanged. SetEnableAdminToolButtons treats true as permission to enable
            // the tool's button.
            ExclusiveStart exStart = new ExclusiveStart();
            return exStart.CheckConflict(tool);
        }

        /// <summary>
        /// 管理ツールの起動状態に応じてメインページのボタンの有効化または無効化を行う処理
        /// </summary>
        private void SetEnableAdminToolButtons()
        {
            // それぞれのツールが起動状態かを調べる
            bool createMutexOfAdminTools = isCreateAdminToolsMutex(ExclusiveStart.AdminToolsNames.AdminTools);
            // The three conflict checks run on every call: at page load, after login, on each
            // one-second tick, and around launches.
            bool createMutexOfLog = isCreateAdminToolsMutex(ExclusiveStart.AdminToolsNames.LogViewer);
            bool createMutexOfRecord = isCreateAdminToolsMutex(ExclusiveStart.AdminToolsNames.RecordEditor);

            // 各ツールの起動状態を更新する
            if (isAdminToolOpening)
            {
                // An opening flag is only ever cleared here. It stays set while its check still
                // returns true and drops on the first call where the check returns false; after
                // that, the button follows the check alone. E.g. after a log viewer click,
                // isLogOpening keeps the Log button disabled until the LogViewer check first
                // reports false.
                isAdminToolOpening = createMutexOfAdminTools;
            }
            if (isLogOpening)
            {
                isLogOpening = createMutexOfLog;
            }
            if (isRecordOpening)
            {
                isRecordOpening = createMutexOfRecord;
            }

            // 各ツールへのショートカットボタンを有効化または無効化する
            // AdminToolsを調べる
            Control_ContentControl_Mask.IsEnabled = Control_ContentControl_Panorama.IsEnabled = Control_ContentControl_ViewRestrict.IsEnabled = Control_ContentControl_Preset.IsEnabled = Control_ContentControl_Intelligent.IsEnabled = (createMutexOfAdminTools && !isAdminToolOpening);
            // LogViewerを調べる
            Control_ContentControl_Log.IsEnabled = (createMutexOfLog && !isLogOpening);
            // RecordEditorを調べる
            Control_ContentControl_Record.IsEnabled = (createMutexOfRecord && !isRecordOpening);
        }

        /// <summary>
        /// 管理者ビューアリンクを押下した時に接続情報と言語を保存する処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Control_Button_AdminViewer_PreviewClick(object sender, System.Windows.RoutedEventArgs e)
        {
            // Nullチェック
            if (Application.Current != null)
            {
                // The credentials are overlaid only when ConnectData exists. The registry write
                // and the language save below run whenever an Application exists.
                if (((App)Application.Current).ConnectData != null)
                {
                    // Main管の情報（改行、スペース、TAB除去済）
                    ConnectionData oriData = ((App)Application.Current).ConnectData;
                    // XMLファイルから読み込む前の情報
                    ConnectionData newData = new ConnectionData();
                    // 置換え
                    if ((!string.IsNullOrEmpty(newData.UserName)) && (newData.UserName.CompareTo(oriData.UserName) != 0))
                    {
                        ((App)Application.Current).ConnectData.UserName = newData.UserName;
                    }
                    // The same rule applies to each credential: a non-empty value from a fresh
                    // ConnectionData that differs from the current value replaces it, and empty
                    // values never overwrite. E.g. a fresh Password that is empty leaves the
                    // current one in place.
                    if ((!string.IsNullOrEmpty(newData.Password)) && (newData.Password.CompareTo(oriData.Password) != 0))
                    {
                        ((App)Application.Current).ConnectData.Password = newData.Password;
                    }
                    if ((!string.IsNullOrEmpty(newData.ProxyUserName)) && (newData.ProxyUserName.CompareTo(oriData.ProxyUserName) != 0))
                    {
                        ((App)Application.Current).ConnectData.ProxyUserName = newData.ProxyUserName;
                    }
                    if ((!string.IsNullOrEmpty(newData.ProxyPassword)) && (newData.ProxyPassword.CompareTo(oriData.ProxyPassword) != 0))
                    {
                        ((App)Application.Current).ConnectData.ProxyPassword = newData.ProxyPassword;
                    }
                }
                // レジストリ登録
                ((App)Application.Current).SetConnectionDataForRegistry();

                // レジストリ登録前に状態を保存
                LanguageModeOnRegistry.SetLanguageData(((App)Application.Current).DisplayCulture.ToLower());
            }

        }

        /// <summary>ページへ遷移するリンクボタン押下時処理</summary>
        private void Control_Button_Click(object sender, RoutedEventArgs e)
        {
            // Handles every launch button. It picks the page, hyperlink and window-search timer by
            // button name and marks the tool as opening. It then opens the page through script,
            // through a timed popup-window request plus the hyperlink, or through the hyperlink
            // alone.
            Button button = (sender as Button);

            // Without an Application, a browser source or a Button sender, nothing is launched,
            // but the event is still marked handled at the end.
            if ((Application.Current != null) && (BrowserInteropHelper.Source != null) && (button != null))
            {
                // Main管の情報（改行、スペース、TAB除去済）
                ConnectionData oriData = ((App)Application.Current).ConnectData;
                // XMLファイルから読み込む前の情報
                ConnectionData newData = new ConnectionData();
                // 置換え
                if ((!string.IsNullOrEmpty(newData.UserName)) && (newData.UserName.CompareTo(oriData.UserName) != 0))
                {
                    ((App)Application.Current).ConnectData.UserName = newData.UserName;
                }
                // Credentials are overlaid by the same non-empty-and-different rule as in the
                // viewer-link handler, so the registry write below sees the updated values.
                if ((!string.IsNullOrEmpty(newData.Password)) && (newData.Password.CompareTo(oriData.Password) != 0))
                {
                    ((App)Application.Current).ConnectData.Password = newData.Password;
                }
                if ((!string.IsNullOrEmpty(newData.ProxyUserName)) && (newData.ProxyUserName.CompareTo(oriData.ProxyUserName) != 0))
                {
                    ((App)Application.Current).ConnectData.ProxyUserName = newData.ProxyUserName;
                }
                if ((!string.IsNullOrEmpty(newData.ProxyPassword)) && (newData.ProxyPassword.CompareTo(oriData.ProxyPassword) != 0))
                {
                    ((App)Application.Current).ConnectData.ProxyPassword = newData.ProxyPassword;
                }

                string page = string.Empty;
                Hyperlink masterHyperlink = null;
                WindowSearchTimer searchTimer = null;
                // The switch uses the button's Name. An unknown name returns before e.Handled is
                // set, so that click stays unhandled.
                switch (button.Name)
                {
                    // マスク編集ページへ遷移する場合
                    case "Control_Button_Mask":
                        page = "mask.xbap";
                        masterHyperlink = Control_Hyperlink_Mask;
                        searchTimer = searchWindowTimer;
                        // The five camera editors share searchWindowTimer and isAdminToolOpening,
                        // so launching any one of them disables all five buttons until the flag
                        // clears.
                        isAdminToolOpening = true;
                        break;
                    // パノラマ編集ページへ遷移する場合
                    case "Control_Button_Panorama":
                        page = "panorama.xbap";
                        masterHyperlink = Control_Hyperlink_Panorama;
                        searchTimer = searchWindowTimer;
                        isAdminToolOpening = true;
                        break;
                    // 利用範囲制限編集ページへ遷移する場合
                    case "Control_Button_ViewRestrict":
                        page = "viewrestrict.xbap";
                        masterHyperlink = Control_Hyperlink_ViewRestrict;
                        searchTimer = searchWindowTimer;
                        isAdminToolOpening = true;
                        break;

                    // プリセットボタン
                    case "Control_Button_Preset":
                        // VBH610VEの場合
                        if (((App)Application.Current).ConnectData != null
                            && ((App)Application.Current).ConnectData.CamType == ConnectionData.CameraType.SelnevelVBH610VE)
                        {
                            page = "preset.xbap";
                        }
                        // VBH41,VBH610D,VBH710Fの場合
                        else
                        {
                            page = "presetfix.xbap";
                        }

                        masterHyperlink = Control_Hyperlink_Preset;
                        searchTimer = searchWindowTimer;
                        isAdminToolOpening = true;
                        break;
                    // インテリジェント編集
                    case "Control_Button_Intelligent":
                        page = "intelligent.xbap";
                        masterHyperlink = Control_Hyperlink_Intelligent;
                        searchTimer = searchWindowTimer;
                        isAdminToolOpening = true;
                        break;

                    // ログビューア
                    case "Control_Button_Log":
                        page = "log.xbap";
                        masterHyperlink = Control_Hyperlink_Log;
                        searchTimer = searchWindowTimerForLog;
                        isLogOpening = true;
                        break;
                    // レコードエディタ
                    case "Control_Button_Record":
                        page = "record.xbap";
                        masterHyperlink = Control_Hyperlink_Record;
                        searchTimer = searchWindowTimerForRecord;
                        isRecordOpening = true;
                        break;
                    default:
                        return;
                }

                // page is always set by the cases above, because the default case returns.
                if (!string.IsNullOrEmpty(page))
                {
                    // .NET 4.0 でも IE10 をインストールしている場合は xbap40 になる
                    if (CLRInfo.GetRuntimeMajorVersion() >= 4)
                    {
                        // The newer runtime uses the 40-suffixed page names, e.g. mask.xbap
                        // becomes mask40.xbap.
                        page = page.Replace(".xbap", "40.xbap");
                    }

                    // ボタンの有効状態を更新する
                    SetEnableAdminToolButtons();

                    // レジストリ登録
                    ((App)Application.Current).SetConnectionDataForRegistry();

                    // レジストリ登録前に状態を保存
                    LanguageModeOnRegistry.SetLanguageData(((App)Application.Current).DisplayCulture.ToLower());

                    // openToolWindow selects the script path. When the script path is not taken,
                    // openXbapWindow decides whether a popup-window request is queued on the
                    // search timer before the hyperlink is clicked.
                    bool openToolWindow = false;      // JavaScriptから子ウィンドウを開くかどうかを宣言
                    bool openXbapWindow = true;     // XbapWindowを開くかどうかを宣言

                    object hostWindow = XbapFTHelper.GetHostWindow();   // Windowオブジェクト

                    // PopupsUseNewWindow[window.open] 取得
                    BrowserSettingStatus.WindowPopupType wpType = BrowserSettingStatus.GetPopupsUseNewWindow();   // 子ウィンドウをIEの別ウィンドウで開くか同じウィンドウで開くか

                    // アドレスを作る
                    string addr = string.Empty;
                    // Addresses are formed by replacing the launcher file name in the current URI,
                    // e.g. .../admintools40.xbap becomes .../mask40.xbap. The script path is
                    // chosen only when the popup setting is separate window; on the older runtime
                    // it also needs a host window.
                    if (CLRInfo.GetRuntimeMajorVersion() >= 4)
                    {
                        // 子ウインドウを別ウィンドウで開く
                        if (wpType == BrowserSettingStatus.WindowPopupType.SeparateWindow)
                        {
                            openToolWindow = true;
                        }

                        // .NetFramework4.0
                        addr = BrowserInteropHelper.Source.AbsoluteUri.Replace("admintools40.xbap", page);
                    }
                    else
                    {
                        // .NetFramework3.5
                        // ウインドウを開く(----window.openメソッド----)
                        if (hostWindow != null)
                        {
                            // 子ウインドウを別ウィンドウで開く
                            if (wpType == BrowserSettingStatus.WindowPopupType.SeparateWindow)
                            {
                                openToolWindow = true;
                            }
                        }
                        else
                        {
                            // ブラウザが使用できず、ブロック設定でない場合はXbapWindowを開かない
                            if (wpType != BrowserSettingStatus.WindowPopupType.BlockedMenu)
                            {
                                // With no host window and a popup setting other than blocked, the
                                // popup-window request is skipped and only the hyperlink is
                                // clicked.
                                openXbapWindow = false;
                            }
                        }

                        // アドレスを作る
                        addr = BrowserInteropHelper.Source.AbsoluteUri.Replace("admintools.xbap", page);
                    }

                    // 公開の場合はlangをつける
                    if (!BrowserInteropHelper.Source.IsFile)
                    {
                        // For web sources the lang query is added here, e.g. ?lang=fr; file
                        // sources get no query at this point.
                        addr += "?lang=" + ((App)Application.Current).DisplayCulture.ToLower();
                    }

                    if (openToolWindow == true)
                    {
                        // Script path: the hosting page opens the address itself. No search timer
                        // starts and the hyperlink is not clicked.
                        try
                        {
                            // window.open
                            if (CLRInfo.GetRuntimeMajorVersion() >= 4)
                            {
                                Assembly entryAssembly = Assembly.GetEntryAssembly();
                                Assembly assemblyInfo = Assembly.LoadFrom(entryAssembly.Location.Substring(0, entryAssembly.Location.LastIndexOf(@"\")) + "/" + "JsXbapIF40.dll");

                                Type CallJSFunction = assemblyInfo.GetType("JsXbapIF40.CallJSFunction");
                                // On runtime 4 or later the bridge's static OpenToolWindow is
                                // called with the address; the older runtime reaches the same
                                // function through the COM script object.
                                CallJSFunction.InvokeMember("OpenToolWindow", BindingFlags.InvokeMethod, null, null, new object[] { addr });
                            }
                            else
                            {
                                Type t = Type.GetTypeFromProgID("mhtmlfile");
                                object document = t.InvokeMember("document", BindingFlags.GetProperty, null, hostWindow, null);	// documentオブジェクト
                                object Script = t.InvokeMember("Script", BindingFlags.GetProperty, null, document, null);	// Scriptオブジェクト

                                Script.GetType().InvokeMember("OpenToolWindow", BindingFlags.InvokeMethod, null, Script, new object[] { addr });
                            }
                        }
                        catch (Exception exception)
                        {
                            // 開けなかったツールの起動中状態を戻してエラーを表示する
                            isAdminToolOpening &= (searchTimer != searchWindowTimer);
                            isLogOpening &= (searchTimer != searchWindowTimerForLog);
                            isRecordOpening &= (searchTimer != searchWindowTimerForRecord);
                            SetEnableAdminToolButtons();
                            AdminToolsMessageBox.ShowMessageWithErrorInfo(((App)Application.Current).MsgBoxEx, AdminToolsMessageBox.MessageCode.Warning_OpenFailed, exception.Message);
                        }
                    }
                    else
                    {
                        if (openXbapWindow == true)
                        {
                            // XbapWindow
                            // PopupWindowに渡すHostNameの判定
                            string host = string.Empty;
                            // HostNameにPortNoが含まれているかを判定する(PortNoが含まれている場合はPortNoを除去する)
                            string hostname;
                            // The host passed to the popup has any trailing port stripped.
                            // "cam01:8080" gives "cam01", and a name without a colon stays as it
                            // is. A value ending in "]" (a bracketed literal without a port) is
                            // kept whole, and a bracketed literal followed by :80 loses only the
                            // :80. With no ConnectData, host stays empty.
                            if (((App)Application.Current).ConnectData != null)
                            {
                                hostname = ((App)Application.Current).ConnectData.HostName;
                                if (!hostname.EndsWith("]"))
                                {
                                    if ((hostname.Split(':').Length) >= 2)
                                    {
                                        // PortNoをセパレータに文字列分割する
                                        host = hostname.Remove(hostname.LastIndexOf(':'));
                                    }
                                    else
                                    {
                                        host = hostname;
                                    }
                                }
                                else
                                {
                                    host = hostname;
                                }
                            }

                            // The current process id is appended as pid. It is joined with ? for
                            // file sources, which have no query yet, or with & for web sources,
                            // after the lang query; e.g. ...mask40.xbap?lang=en&pid=4321. The same
                            // id goes into the timer's Tag.
                            int currentID = System.Diagnostics.Process.GetCurrentProcess().Id;
                            string pID = currentID.ToString();
                            addr += BrowserInteropHelper.Source.IsFile ? "?" : "&";
                            addr += "pid=" + pID;

                            // The size resource keys are built from the button name:
                            // Control_Button_Preset gives _Preset, so the keys start as
                            // Other_Width_Preset and Other_Height_Preset. They then gain an
                            // optional _Large or _Fix and finally _JA; e.g. a fixed camera in
                            // Japanese reads Other_Width_Preset_Fix_JA.
                            string addString = button.Name.Replace("Control_Button", string.Empty);
                            string pageWidthKey = "Other_Width" + addString;
                            string pageHeightKey = "Other_Height" + addString;

                            if (addString == "_Intelligent")
                            {
                                System.Windows.Size previewSize = DisplayStatusForVBAdminToolsOnRegistry.GetDisplayImageSize();
                                // Intelligent editor: _Large is taken only when the stored preview
                                // width is not 480 and its height is not 270; otherwise _Fix is
                                // added for the first model type. E.g. 640x360 gives _Large, while
                                // 480x360 gives no _Large and gets _Fix only if the camera type
                                // matches.
                                if (previewSize.Width != 480.0 && previewSize.Height != 270.0)
                                {
                                    pageWidthKey += "_Large";
                                    pageHeightKey += "_Large";
                                }
                                else
                                {
                                    if (((App)Application.Current).ConnectData != null && ((App)Application.Current).ConnectData.CamType == ConnectionData.CameraType.SelnevelVBH41)
                                    {
                                        pageWidthKey += "_Fix";
                                        pageHeightKey += "_Fix";
                                    }
                                }
                            }
                            if (addString == "_Preset")
                            {
                                if (((App)Application.Current).ConnectData != null && ((App)Application.Current).ConnectData.CamType == ConnectionData.CameraType.SelnevelVBH41)
                                {
                                    pageWidthKey += "_Fix";
                                    pageHeightKey += "_Fix";
                                }
                            }

                            // The culture test ignores case, so a stored "JA" also selects the _JA
                            // keys.
                            if (((App)Application.Current).DisplayCulture.Equals("ja", StringComparison.CurrentCultureIgnoreCase))
                            {
                                pageWidthKey += "_JA";
                                pageHeightKey += "_JA";
                            }

                            // Each built key must resolve through FindResource to a string holding
                            // an integer. The two values are the base window width and height
                            // before the preview and DPI adjustments.
                            int width = int.Parse(((App)Application.Current).FindResource(pageWidthKey) as string);
                            int height = int.Parse(((App)Application.Current).FindResource(pageHeightKey) as string);

                            if ((addString == "_Mask") || (addString == "_Preset") || (addString == "_ViewRestrict"))
                            {
                                System.Windows.Size previewSize = DisplayStatusForVBAdminToolsOnRegistry.GetDisplayImageSize();
                                // Mask, Preset and ViewRestrict windows change by the preview's
                                // difference from 480x270, then gain 8 px each for borders and
                                // shadow. A 640x360 preview adds 160+8 to the width and 90+8 to
                                // the height; a smaller preview shrinks both by the difference.
                                width += (int)previewSize.Width - 480;
                                height += (int)previewSize.Height - 270;

                                // 枠線の余白ぶん追加
                                width += 8;  // 左右の枠線2px＋影1px・2px
                                height += 8; // 上下の枠線2px＋影1px・2px
                            }

                            // DPIを取得し、正しいWindowサイズを再計算
                            if (XbapFTHelper.IsBrowserTypeIE() == true)
                            {
                                // Both values start at 96 DPI, and GetDpi may overwrite them
                                // through ref.
                                float dpiX = 96.0f, dpiY = 96.0f;
                                XbapFTHelper.GetDpi(((App)Application.Current).MainWindow, ref dpiX, ref dpiY);

                                if (dpiX >= 120 && dpiY >= 120)
                                {
                                    // DPI取り違え時の対策 （ポップアップウィンドウ）

                                    width = (int)Math.Ceiling((width * 1.25)) + 3;
                                    height = (int)Math.Ceiling((height * 1.25)) + 8;
                                }
                            }

                            // window.open
                            searchTimer.Tag = new object[] { page, pID, AdminToolsString.GetString("Other" + addString + "ApplicationName"), host, width, height };
                            // The Tag carries page, pid, localized tool name, host, width and
                            // height in that order. The timer is started with it, and the
                            // hyperlink below then navigates to the same address.
                            searchTimer.Start();
                        }

                        // １つ目として情報を設定する
                        masterHyperlink.NavigateUri = new Uri(addr);
                        // The hyperlink is clicked whenever the script path was not taken, whether
                        // or not a popup-window request was queued.
                        masterHyperlink.DoClick();
                    }
                }
            }

            // Marks the click handled on every path that reaches here, including when the guard at
            // the top fails.
            e.Handled = true;
        }

        /// <summary>
        /// 表示する言語の設定.
        /// </summary>
        /// <param name="langMode">言語モード</param>
        /// <remarks>
        /// Internet ExplorerのURLでの言語指定、Internet Explorer設定画面またはAdobe(TM) Flash(R) Playerの言語による指定、
        /// OSの言語による指定、カメラ本体からの管理ツール起動の優先度で言語を選択する。
        /// （Internet Explorerを使わない場合はレジストリに登録されている言語を選択する）
        /// </remarks>
        /// <remarks>
        /// パブリックメンバーなのでNullチェックを厳しくする
        /// </remarks>
        public void SetDisplayLang(string langMode)
        {
            // All work requires an Application; without one the call changes nothing, not even the
            // main viewer's visibility.
            if (Application.Current != null)
            {
                // 表示言語を設定する(言語モードを制限された言語から取得する)
                ((App)Application.Current).DisplayCulture = GetModeInSupportedLanguage(langMode);

                // フォントの変更 (日本語は"MS UI Gothic"、日本語以外"Tahoma")
                switch (((App)Application.Current).DisplayCulture)
                {
                    // This is a case-sensitive match on the normalized culture: only exactly "ja"
                    // gets the Japanese UI font, and every other value, listed or not, gets
                    // Tahoma.
                    case "ja":
                        FontFamily = new FontFamily("MS UI Gothic");
                        break;
                    case "en":
                    case "fr":
                    case "it":
                    case "de":
                    case "es":
                        FontFamily = new FontFamily("Tahoma");
                        break;
                    default:
                        FontFamily = new FontFamily("Tahoma");
                        break;
                }

                // カレントCultureの設定
                Thread.CurrentThread.CurrentUICulture = System.Globalization.CultureInfo.CreateSpecificCulture(((App)Application.Current).DisplayCulture);

                // 言語データ対応のテキストブロックの文字サイズの調整
                TextFormattingModeSetup.SetTextFormattingMode(this);

                // 各説明を言語リソースから読み込んで設定する
                WindowTitle = AdminToolsString.GetString("Other_ApplicationName");

                Control_Button_AdminViewer.ButtonText = AdminToolsString.GetString("Other_AdminViewerButton");
                Control_Button_SettingPage.ButtonText = AdminToolsString.GetString("Other_SettingPageButton");
                Control_Button_TopPage.ButtonText = AdminToolsString.GetString("Other_TopPageButton");

                Control_TextBlock_Title.Text = AdminToolsString.GetString("Other_ApplicationName");
                Control_TextBlock_Mask.Text = AdminToolsString.GetString("Other_MaskApplicationName");
                Control_TextBlock_Panorama.Text = AdminToolsString.GetString("Other_PanoramaApplicationName");
                Control_TextBlock_ViewRestrict.Text = AdminToolsString.GetString("Other_ViewRestrictApplicationName");
                Control_TextBlock_Preset.Text = AdminToolsString.GetString("Other_PresetApplicationName");
                Control_TextBlock_Intelligent.Text = AdminToolsString.GetString("Other_IntelligentApplicationName");

                Control_TextBlock_Log.Text = AdminToolsString.GetString("Other_LogApplicationName");
                Control_TextBlock_Record.Text = AdminToolsString.GetString("Other_RecordApplicationName");

                // The agreement and login controls receive the same normalized culture, so all
                // three screens share one language.
                eulaControl.SetDisplayLang(((App)Application.Current).DisplayCulture);

                Control_UserControl_LoginControl.SetDisplayLang(((App)Application.Current).DisplayCulture);

                //メインページURL（非Nullチェック）
                if (BrowserInteropHelper.Source != null)
                {
                    //　管理者ビューアリンク
                    if (CLRInfo.GetRuntimeMajorVersion() >= 4)
                    {
                        // Admin viewer link: the launcher path inside the current URI is replaced,
                        // e.g. .../application/admintools40.xbap becomes
                        // .../viewer/admin/de/admin.html for de. If the URI lacks that path,
                        // Replace leaves it unchanged.
                        Control_Button_AdminViewer.NavigateUri = new Uri(BrowserInteropHelper.Source.AbsoluteUri.Replace("/application/admintools40.xbap", "/viewer/admin/" + ((App)Application.Current).DisplayCulture.ToLower() + "/admin.html"));
                    }
                    else
                    {
                        Control_Button_AdminViewer.NavigateUri = new Uri(BrowserInteropHelper.Source.AbsoluteUri.Replace("/application/admintools.xbap", "/viewer/admin/" + ((App)Application.Current).DisplayCulture.ToLower() + "/admin.html"));
                    }

                    // トップページリンク
                    string setHtmlFile = ((App)Application.Current).DisplayCulture.ToLower() == "en" ? "/index.html" : "/index-" + ((App)Application.Current).DisplayCulture.ToLower() + ".html";
                    if (BrowserInteropHelper.Source.IsFile)
                    {
                        if (CLRInfo.GetRuntimeMajorVersion() >= 4)
                        {
                            Control_Button_TopPage.NavigateUri = new Uri(BrowserInteropHelper.Source.AbsoluteUri.Replace("/application/admintools40.xbap", setHtmlFile));
                        }
                        else
                        {
                            Control_Button_TopPage.NavigateUri = new Uri(BrowserInteropHelper.Source.AbsoluteUri.Replace("/application/admintools.xbap", setHtmlFile));
                        }
                    }
                    else
                    {
                        // 設定ページリンク
                        Control_Button_SettingPage.NavigateUri = new Uri(BrowserInteropHelper.Source.GetLeftPart(UriPartial.Authority) + "/admin/index.html?lang=" + ((App)Application.Current).DisplayCulture.ToLower());
                        Control_Button_TopPage.NavigateUri = new Uri(BrowserInteropHelper.Source.GetLeftPart(UriPartial.Authority) + setHtmlFile);
                    }
                }

                // メイン画面を表示
                Control_ScrollViewer_Main.Visibility = Visibility.Visible;
            }
        }

        /// <summary>呼び出し元（LIVE VIEW）のモードを保持する</summary>
        /// <param name="langMode"></param>
        /// <remarks>
        /// パブリックメンバーなのでNullチェックを厳しくする
        /// </remarks>
        public void KeepLangMode(string langMode)
        {
            if (Application.Current != null)
            {
                ((App)Application.Current).IsKeepLangMode = true;
                // Records on App that the caller's language mode is kept, and saves the normalized
                // code in the registry. The page's displayed language is not changed by this call.
                LanguageModeOnRegistry.SetLanguageData(GetModeInSupportedLanguage(langMode));
            }
        }

        /// <summary>
        /// ブラウザからタイトルを更新する場合に呼び出される処理
        /// </summary>
        /// <param name="langMode"></param>
        /// <remarks>
        /// パブリックメンバーなのでNullチェックを厳しくする
        /// </remarks>
        public void SetWindowTitle(string langMode)
        {
            // Only the stored display culture and the window title change; fonts, texts, links and
            // the thread culture are left as they were.
            if (Application.Current != null)
            {
                // 表示言語を設定する(言語モードを制限された言語から取得する)
                ((App)Application.Current).DisplayCulture = GetModeInSupportedLanguage(langMode);

                // タイトルの設定
                WindowTitle = AdminToolsString.GetString("Other_ApplicationName");
            }
        }

        /// <summary>
        /// 言語モードを制限された言語から取得する
        /// </summary>
        /// <param name="langMode">言語モード</param>
        /// <returns>言語リソースで対応する言語モード</returns>
        /// <remarks>
        /// 外部から呼ばれることがあるので、Nullチェックを厳しくする
        /// </remarks>
        private string GetModeInSupportedLanguage(string langMode)
        {
            // Null or empty input returns the OS UI culture's two-letter code without checking it
            // against the six supported codes, so e.g. a Chinese system yields "zh", which
            // SetDisplayLang then handles with its default font.
            if (string.IsNullOrEmpty(langMode))
            {
                // OSが持っているISO 639-1ベース2文字の言語コード
                return System.Threading.Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName;
            }

            // Supported codes are matched ignoring case and returned with their original case:
            // "FR" comes back as "FR", while "pt" or "en-US" becomes "en".
            if ((!langMode.Equals("ja", StringComparison.CurrentCultureIgnoreCase))
                && (!langMode.Equals("en", StringComparison.CurrentCultureIgnoreCase))
                && (!langMode.Equals("fr", StringComparison.CurrentCultureIgnoreCase))
                && (!langMode.Equals("it", StringComparison.CurrentCultureIgnoreCase))
                && (!langMode.Equals("de", StringComparison.CurrentCultureIgnoreCase))
                && (!langMode.Equals("es", StringComparison.CurrentCultureIgnoreCase))
                )
            {
                return "en";
            }
            return langMode;
        }
    }
}
