/*
 * Runs the recording downloader's main page. On load it locks the camera connection, checks the
 * saved download folder and fills the movie list. Its buttons start reload, download and delete
 * jobs in the background. Both BackgroundWorkers use the same DoWork, ProgressChanged and
 * RunWorkerCompleted handlers, and the object passed to RunWorkerAsync (BackgroundDownload,
 * BackgroundDelete) picks the job, carrying a BackgroundBaseData bag with the list control,
 * progress control, filter and sort state. While a job runs, the progress control and a
 * page-disabling grid are shown, and a bgWorker.IsBusy check stops a second job from starting on
 * that worker.
 */
namespace Selnevel.RecordedVideoUtility {
    using System;
    using System.Collections.Generic;
    using System.Text;
    using System.IO;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using Selnevel.Common;
    using Selnevel.Common.NetWork;
    using Selnevel.Common.Tools;
    using Selnevel.RecordedVideoUtility.Data;
    using Selnevel.RecordedVideoUtility.UI;
    using Selnevel.RecordedVideoUtility.Logic;
    using Selnevel.RecordedVideoUtility.Logic.Util;
    using Selnevel.RecordedVideoUtility.Logic.Mov;
    using System.Windows.Threading;
    using System.ComponentModel;
    using System.Windows.Controls.Primitives;
    using System.Runtime.InteropServices;
    using System.Windows.Forms;

    /// <summary>
    /// 録画ダウンローダのメイン画面のクラス
    /// </summary>
    public partial class MainPage : System.Windows.Controls.Page {
        #region define
        /// <summary>
        /// ホストのパスで残りの文字数
        /// </summary>
        private const int BELOW_HOSTDIR_MAX_PATH = 70;
        /// <summary>
        /// パスの最大文字数
        /// </summary>
        private const int MAX_PATH = 260;
        ///<summary>
        ///システムフォルダを指し示す定数(共通)
        ///</summary>
        private const int CSIDL_COMMON_APPDATA = 0x23;

        ///<summary>
        ///システムフォルダを指し示す定数(64bitOSの32bitアプリケーションからの見え方)
        ///</summary>
        private const int CSIDL_PROGRAM_FILES = 0x26;

        ///<summary>
        ///システムフォルダを指し示す定数（OS関連)
        ///</summary>
        private const int CSIDL_WINDOWS = 0x24;

        /// <summary>
        /// パスの(x86)文字列
        /// </summary>
        private const string STR_X86 = " (x86)";

        /// <summary>
        /// (x86)文字数
        /// </summary>
        private const int X86_LEN = 6;

        /// <summary>
        /// ProgramData文字列
        /// </summary>
        private const string STR_PROGRAM_DATA = "ProgramData";


        /// <summary>
        /// Equals the character count of STR_PROGRAM_DATA ("ProgramData" is 11 characters), so the
        /// two must change together.
        /// </summary>
        private const int PROGRAM_DATA_LEN = 11;
        /// <summary>
        /// Application Dataパス文字列
        /// </summary>
        private const string STR_APP_DATA = @"Documents and Settings\All Users\Application Data";

        /// <summary>
        /// あまりの文字数
        /// </summary>
        private const int DRIVE_LEN = 3;
        /// <summary>
        /// 成功
        /// </summary>
        private const int S_OK = 0;
        #endregion

        #region win32
        /// <summary>
        /// Win32 EnumWindows calls the callback once for each top-level window, passing lParam
        /// through unchanged.
        /// </summary>
        [DllImport("user32", EntryPoint = "EnumWindows", CharSet = CharSet.Auto)]
        private static extern int EnumWindows(EnumerateWindowsCallback lpEnumFunc, int lParam);

        /// <summary>
        /// Returns nonzero when the window has the visible style, so callers compare against zero
        /// rather than a bool.
        /// </summary>
        [DllImport("user32", EntryPoint = "IsWindowVisible", CharSet = CharSet.Auto)]
        private static extern int IsWindowVisible(IntPtr hWnd);

        /// <summary>
        /// Walks up the window tree; flags is one of the Win32 GA_ values that says which ancestor
        /// to return.
        /// </summary>
        [DllImport("user32", EntryPoint = "GetAncestor", CharSet = CharSet.Auto)]
        private static extern IntPtr GetAncestor(IntPtr hwnd, int flags);

        /// <summary>
        /// Returns the parent or owner window handle, or IntPtr.Zero when there is none.
        /// </summary>
        [DllImport("user32", EntryPoint = "GetParent", CharSet = CharSet.Auto)]
        private static extern IntPtr GetParent(IntPtr hwnd);

        /// <summary>
        /// Queues the message on the target window's thread and returns at once, without waiting
        /// for it to be handled.
        /// </summary>
        [DllImport("user32", EntryPoint = "PostMessage", CharSet = CharSet.Auto)]
        private static extern bool PostMessage(IntPtr hwnd, int msg, IntPtr wparam, IntPtr lparam);

        /// <summary>
        /// Writes the folder path into lpszPath, so the StringBuilder needs room for MAX_PATH
        /// characters; success is reported as S_OK (0).
        /// </summary>
        [DllImport("shfolder.dll", EntryPoint = "SHGetFolderPath", CharSet = CharSet.Auto)]
        private static extern int SHGetFolderPath(IntPtr hwndOwner, int nFolder, IntPtr hToken, int dwFlags, StringBuilder lpszPath);
        #endregion

        #region member variable
        /// <summary>
        /// プレイヤー
        /// </summary>
        private DispatcherTimer playerTimer = new DispatcherTimer();
        /// <summary>
        /// バックグラウンド処理
        /// </summary>
        private BackgroundWorker bgWorker = new BackgroundWorker();
        /// <summary>
        /// ローカルサーチ実行用のバッググランド
        /// </summary>
        private BackgroundWorker bgWorker_LocalSearch = new BackgroundWorker();
        /// <summary>
        /// セレクション実行用のバッググランド
        /// </summary>
        private BackgroundWorker bgWorker_SelectionChanged;

        /// <summary>
        /// 早送りか進んでいるか
        /// </summary>
        private bool isFwd = true;

        /// <summary>
        /// フィルタロギング保持
        /// </summary>
        private FilterSettingData filterSetting = new FilterSettingData();

        /// <summary>
        /// 動画リストで最後に選択したインデックス
        /// </summary>
        private int LastMovieListSelectIndex = -1;

        /// <summary>
        /// 動画変換の出力フォルダパス
        /// </summary>
        private string exportFolderPath = string.Empty;

        /// <summary>
        /// 最後にクリックした日時
        /// </summary>
        private DateTime lastClickDateTime = DateTime.Now;

        /// <summary>
        /// 前回の再生ポジション
        /// </summary>
        private int prevPos = -1;

        /// <summary>
        /// 最後にH264を再生した場合の終了位置を保持
        /// </summary>
        private bool isH264ToEnd = false;

        /// <summary>
        /// 上書きメッセージを人力で閉じたかどうか
        /// </summary>
        private bool isShowOverWritingMessage = false;

        /// <summary>
        /// 左右ボタンでの画像の表示比率
        /// </summary>
        private Size showingImageProportion = new Size(16, 9);

        /// <summary>
        /// リスト表示がマウスで操作されてるか
        /// </summary>
        private bool isMovieListChanging_Mouse = false;

        /// <summary>
        /// リスト表示がキーで操作されてるか
        /// </summary>
        private bool isMovieListChanging_Key = false;

        /// <summary>
        /// 再接続時データ保持用
        /// </summary>
        private ConnectionData connectionDataForReconnect = null;

        /// <summary>
        /// IDリスト
        /// </summary>
        private List<string> ID_List;

        /// <summary>
        /// ソートに使用するカラム
        /// </summary>
        private MovieListViewColumn.ColumnDataType sortType = MovieListViewColumn.ColumnDataType.RecDate;

        /// <summary>
        /// ソートの順序
        /// </summary>
        private MovieListSorter.SortDirection sortDirection = MovieListSorter.SortDirection.Descend;

        /// <summary>
        /// スライダー初期化フラグ
        /// </summary>
        private bool isSliderInitialize = false;

        /// <summary>
        /// h264デコーダマネージャ
        /// </summary>
        private H264DecoderManager h264DecoderManager = null;

        /// <summary>
        /// h264の再生中フラグ
        /// </summary>
        private bool isPlayH264 = false;
        #endregion
        #region public
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public MainPage() {
            // Must run before any named control below is touched, because the XAML fields are only
            // assigned here.
            InitializeComponent();
            TextFormattingModeSetup.SetTextFormattingMode(this);

            // TimeSpan(days, hours, minutes, seconds, milliseconds), so the player timer ticks
            // every 10 seconds.
            playerTimer.Interval = new System.TimeSpan(0, 0, 0, 10, 0);
            playerTimer.Tick += new EventHandler(playerTimer_Tick);

            //バッググラウンド初期設定
            this.bgWorker.WorkerReportsProgress = true;
            // Cancellation support is needed by MainPage_Exit, which calls CancelAsync on this
            // worker.
            this.bgWorker.WorkerSupportsCancellation = true;
            this.bgWorker.DoWork += new DoWorkEventHandler(bgWorker_DoWork);
            this.bgWorker.ProgressChanged += new ProgressChangedEventHandler(bgWorker_ProgressChanged);
            this.bgWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bgWorker_RunWorkerCompleted);

            //ローカルサーチ用のバッググラウンド初期設定
            this.bgWorker_LocalSearch.WorkerReportsProgress = true;
            // The local-search worker shares all three handlers with bgWorker, so the handlers
            // must tell jobs apart by their argument, not by which worker raised the event.
            this.bgWorker_LocalSearch.WorkerSupportsCancellation = true;
            this.bgWorker_LocalSearch.DoWork += new DoWorkEventHandler(bgWorker_DoWork);
            this.bgWorker_LocalSearch.ProgressChanged += new ProgressChangedEventHandler(bgWorker_ProgressChanged);
            this.bgWorker_LocalSearch.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bgWorker_RunWorkerCompleted);

            // Lets the user's cancel on the progress control reach progress_Cancel.
            Control_ProgressControl_Progress.CancelEvent += new ProgressControl.ProgressCancelledEventHandler(progress_Cancel);

            // Assigned with = rather than +=, so this replaces any delegate the timeline already
            // held.
            Control_Slider_Timeline.SliderValueChanged = new MovieTimelineControl.SliderValueChangedDelegate(Control_Slider_Timeline_ValueChanged);

            // Closing the SD status panel hides the page-disabling grid that
            // Control_Button_ShowSdStatus_Click showed.
            Control_SdCardStatus.SDCardStatusClosedEvent += new SdCardStatusCtrl.SDCardStatusClosed(SDCardStatusClosed);

            // Both date-range year fields start at the current year.
            Control_YearDateTimeEditSpinControl_StartDate.txtYear.Text = DateTime.Now.Year.ToString();
            Control_YearDateTimeEditSpinControl_EndDate.txtYear.Text = DateTime.Now.Year.ToString();

            // Sizes the movie list once at construction, before any data is loaded.
            this.AdjustMovieListHeight();

            // Starts empty, so later code can add to it without a null check.
            ID_List = new List<string>();
        }

        /// <summary>
        /// MainPage終了
        /// </summary>
        public void MainPage_Exit() {
            // Only a running MOV conversion is cancelled on exit; downloads, deletes and list
            // updates are left to finish on their own.
            if (this.Control_ProgressControl_Progress.Visibility == Visibility.Visible &&
                this.Control_ProgressControl_Progress.ProgressType == ProgressControl.Type.ConvertToMov &&
                this.bgWorker.IsBusy == true) {

                // CancelAsync only sets CancellationPending; the job must poll it to stop, so the
                // loop below waits for it.
                this.bgWorker.CancelAsync();

                // IsBusy clears only when the worker's completion is handled on the UI thread, so
                // window messages are pumped here to let that happen.
                while (this.bgWorker.IsBusy) {
                    System.Windows.Forms.Application.DoEvents();
                }
            }
        }
        #endregion
        #region event handler
        /// <summary>
        /// ページロード時の処理
        /// </summary>
        /// <param name="sender">イベントに関連付いたオブジェクト</param>
        /// <param name="e">イベント引数</param>
        private void Page_Title_Main_Initialized(object sender, EventArgs e) {
            // On runtimes older than 4 a C runtime DLL is loaded explicitly before anything else
            // on the page runs.
            if (CLRInfo.GetRuntimeMajorVersion() < 4) {
                LoadCRuntimeDLL.LoadDLL();
            }
        }

        /// <summary>
        /// ページロード時の処理(2回実行されるが、Loadedを読み直して戻すことで実行を一回にしている)
        /// </summary>
        /// <param name="sender">イベントに関連付いたオブジェクト</param>
        /// <param name="e">イベント引数</param>
        private void Page_Loaded(object sender, System.Windows.RoutedEventArgs e) {
            // Removing a new delegate instance works because delegate equality compares target and
            // method, so later Loaded events no longer reach this handler.
            this.Loaded -= new System.Windows.RoutedEventHandler(this.Page_Loaded);

            // ダウンロード状況の初期設定
            this.Control_Label_FrameNumber.Content = string.Format(UtilFunction.GetResourceString("Control_Label_FrameNumberTitle"), "-", "-");
            // The item count is shown before the camera connection is tried, so it appears even if
            // startup stops below.
            UpdateListCount();

            //カメラに接続
            int ret = 0;
            // An exception from Lock is passed to NetworkExcept_StartUp and the rest of the load
            // is skipped.
            try {
                ret = RiUtilityGlobal.Instance.CameraCommunicator.Lock();
            } catch (Exception ex) {
                NetworkExcept_StartUp(ex);
                return;
            }

            //すでに接続されている場合は何もしない
            if (ret == (int)EXMEM2.EXMEMSC_RESULT.EXMEMSC_RESULT_CONFLICT) {
                (System.Windows.Application.Current as App).ShowMessageAndDisabled(SDCardMessageBox.MessageCode.Warning_ConflictRecUtility);
                // A conflicting lock, an NG result or a COM result each show a message, disable
                // the page and stop loading; only OK starts the acknowledgement, and any other
                // code falls through and continues.
                return;
            } else if (ret == (int)EXMEM2.EXMEMSC_RESULT.EXMEMSC_RESULT_NG || ret == (int)EXMEM2.EXMEMSC_RESULT.EXMEMSC_RESULT_COM) {
                (System.Windows.Application.Current as App).ShowMessageAndDisabled(SDCardMessageBox.MessageCode.Error_Connection);
                return;
            } else if (ret == (int)EXMEM2.EXMEMSC_RESULT.EXMEMSC_RESULT_OK) {
                (System.Windows.Application.Current as App).StartAck();
            }

            //通信経路変更用データをここでセットして破棄
            if (this.connectionDataForReconnect != null) {
                // The saved reconnection data is applied once and then dropped, so a later load
                // does not apply it again.
                this.connectionDataForReconnect.SetConnectionData();
                this.connectionDataForReconnect = null;
            }

            // カメラからデータの取得
            RiUtilityGlobal.Instance.IndexMng.GMTOffset = RiUtilityGlobal.Instance.CameraCommunicator.GetGMTOffset();

            // 動画の保存場所の設定
            //ダウンロードルートパス取得
            RiUtilityGlobal.Instance.DownloadRootFolderPath = UtilFunction.GetDownloadFolderPathFromRegistry();

            // The text box shows the registry value before validation, and is cleared below if the
            // folder turns out unusable.
            Control_TextBox_DownloadFolder.Text = RiUtilityGlobal.Instance.DownloadRootFolderPath;

            // An empty or null root path skips all checks and is left empty, with no error
            // message.
            if (string.IsNullOrEmpty(RiUtilityGlobal.Instance.DownloadRootFolderPath) == false) {
                // Stays false on invalid characters, a path that is too long, a failed
                // IsValidFolder check or a failed create, and any of these triggers the reset
                // below.
                var isHostDirMake = false;
                if (RiUtilityGlobal.Instance.DownloadRootFolderPath.IndexOfAny(Path.GetInvalidPathChars()) >= 0) {
                    //変なパスが入っていたら飛ばす
                } else {
                    //それぞれの最大文字数が決まっているので、指定したダウンロードパスに更にパスが付加されたときの最大値がパスの最大値を超えるか
                    int hostDirMaxLength = Path.GetFileName(RiUtilityGlobal.Instance.HostDownloadFolderPath).Length + BELOW_HOSTDIR_MAX_PATH;
                    // Reserves the host folder name plus 70 characters under the root. For
                    // example, a host folder name of 10 characters gives 80, so the root must be
                    // shorter than 180 characters to pass.
                    if (RiUtilityGlobal.Instance.DownloadRootFolderPath.Length + hostDirMaxLength < MAX_PATH) {
                        // Folder creation is tried only after the length check, so an overlong
                        // path is never created on disk.
                        if (IsValidFolder(RiUtilityGlobal.Instance.HostDownloadFolderPath)) {
                            //出来上がったパスの長さが問題なければフォルダを作成
                            try {
                                // Only creates the folder when it is missing; an existing folder
                                // counts as success.
                                if (Directory.Exists(RiUtilityGlobal.Instance.HostDownloadFolderPath) == false) {
                                    Directory.CreateDirectory(RiUtilityGlobal.Instance.HostDownloadFolderPath);
                                }
                                // Reached only when creation did not throw; any exception is
                                // swallowed and leaves the flag false.
                                isHostDirMake = true;
                            } catch (Exception) {
                            }
                        }
                    }
                }
                // The second Directory.Exists check catches a folder that vanished or was never
                // made. In that case the root is cleared in memory, in the UI and in the registry,
                // so the next start does not retry the bad path.
                if (isHostDirMake == false || Directory.Exists(RiUtilityGlobal.Instance.HostDownloadFolderPath) == false) {
                    RiUtilityGlobal.Instance.DownloadRootFolderPath = string.Empty;
                    Control_TextBox_DownloadFolder.Text = string.Empty;
                    UtilFunction.SetDownloadFolderPathToRegistry(string.Empty);
                    //設定ファイルから取得パスに対してディレクトリが作成できない場合にメッセージを出す
                    SDCardMessageBox.ShowMessage((System.Windows.Application.Current as App).MsgBoxEx, SDCardMessageBox.MessageCode.Error_DownloadFolderCreateFailed);
                }
            }

            // 動画リストの取得
            this.ReloadFunction(ProgressControl.Type.UpdateMovieList, true, false, true, null);
        }


        /// <summary>
        /// UnLoaded時の処理
        /// </summary>
        /// <param name="sender">イベントを発動したオブジェクト</param>
        /// <param name="e">イベント引数</param>
        private void Page_Unloaded(object sender, System.Windows.RoutedEventArgs e) {
        }


        /// <summary>
        /// 更新ボタン押下
        /// </summary>
        /// <param name="sender">ボタン</param>
        /// <param name="e">イベントの引数</param>
        private void Control_Button_Reload_Click(object sender, RoutedEventArgs e) {
            // Same job as the initial load, but it passes an error message code, where the page
            // load passes null.
            this.ReloadFunction(ProgressControl.Type.UpdateMovieList, true, false, true, SDCardMessageBox.MessageCode.Error_UpdateFailed);
        }


        /// <summary>
        /// ダウンロード状況更新ボタン押下
        /// </summary>
        /// <param name="sender">ボタン</param>
        /// <param name="e">イベントの引数</param>
        private void Control_Button_UpdateDownloadState_Click(object sender, RoutedEventArgs e) {
            // Uses the UpdateDownloadStatus progress type with different flags, and reports
            // failure with its own message code.
            this.ReloadFunction(ProgressControl.Type.UpdateDownloadStatus, false, true, true, SDCardMessageBox.MessageCode.Error_UpdateDownloadFailed);
        }


        /// <summary>
        /// SD状態表示ボタン押下
        /// </summary>
        /// <param name="sender">ボタン</param>
        /// <param name="e">イベントの引数</param>
        private void Control_Button_ShowSdStatus_Click(object sender, RoutedEventArgs e) {
            try {
                // A dead session shows the restart warning and disables the page instead of
                // opening the panel.
                if (!RiUtilityGlobal.Instance.CameraCommunicator.Exmem.CheckSession()) {
                    (System.Windows.Application.Current as App).ShowMessageAndDisabled(SDCardMessageBox.MessageCode.Warning_UrgedRestart);
                    return;
                }

                // Initialize runs before the panel is made visible; if it throws, NetworkExcept
                // handles it and the panel stays hidden.
                Control_SdCardStatus.Initialize();
            } catch (Exception ex) {
                NetworkExcept(ex);
                return;
            }
            // SDの容量/残量状態表示
            this.Control_SdCardStatus.Visibility = Visibility.Visible;
            this.Control_Grid_PageDisable.Visibility = Visibility.Visible;
        }


        /// <summary>
        /// sdcard画面からイベントを受け取る
        /// </summary>
        private void SDCardStatusClosed() {
            // Only the disabling grid is hidden here; the status control handles its own
            // visibility.
            this.Control_Grid_PageDisable.Visibility = Visibility.Hidden;
        }


        /// <summary>
        /// ダウンロードボタン処理
        /// </summary>
        /// <param name="sender">ボタン</param>
        /// <param name="e">イベントの引数</param>
        private void Control_Button_Donwload_Click(object sender, RoutedEventArgs e) {
            // Playback is stopped even when the busy check below then rejects the click.
            this.StopPlayerTimer();

            // Only one job may run on bgWorker; a click during a job is ignored with no message.
            if (this.bgWorker.IsBusy == true) {
                return;
            }

            // The progress control and the disabling grid are shown before the list is built,
            // blocking the page for the whole job.
            this.Control_ProgressControl_Progress.ProgressType = ProgressControl.Type.DownloadMovie;
            this.Control_ProgressControl_Progress.Visibility = Visibility.Visible;
            this.Control_Grid_PageDisable.Visibility = Visibility.Visible;

            // pcにあるものは除外
            List<IndexData> list = new List<IndexData>();
            // With exactly one selected item it is queued as is, even if it is already fully
            // downloaded.
            if (this.Control_ListView_MovieList.SelectedItems.Count == 1) {
                list.Add(this.Control_ListView_MovieList.SelectedItem as IndexData);
            } else {
                // With several selected items, only those not COMPLETE on the PC are kept, in the
                // list's display order rather than selection order; an empty selection still
                // starts the job, with an empty list.
                for (int i = 0; i < this.Control_ListView_MovieList.Items.Count; i++) {
                    if (this.Control_ListView_MovieList.SelectedItems.Contains(this.Control_ListView_MovieList.Items[i])) {
                        IndexData indexData = this.Control_ListView_MovieList.Items[i] as IndexData;
                        if (indexData.PcExist != IndexData.DownloadedType.COMPLETE) {
                            list.Add(indexData);
                        }

                    }
                }
            }

            // The bag carries the controls and the filter and sort state, so the job can refresh
            // the list afterwards with the current view settings.
            BackgroundBaseData data = new BackgroundBaseData();

            data.SetData(BackgroundBaseData.DataType.INDEXDATALIST, list);
            data.SetData(BackgroundBaseData.DataType.DOWNLOADHOSTFOLDERPATH, RiUtilityGlobal.Instance.HostDownloadFolderPath);
            data.SetData(BackgroundBaseData.DataType.MOVIELISTCONTROL, this.Control_ListView_MovieList);
            data.SetData(BackgroundBaseData.DataType.PROGRESSCONTROL, this.Control_ProgressControl_Progress);
            data.SetData(BackgroundBaseData.DataType.FILTERSETTING, this.filterSetting);
            data.SetData(BackgroundBaseData.DataType.SORTTYPE, this.sortType);
            data.SetData(BackgroundBaseData.DataType.SORTDIRECTION, this.sortDirection);

            // The BackgroundDownload object becomes e.Argument in the shared DoWork handler, which
            // decides what runs.
            this.bgWorker.RunWorkerAsync(new BackgroundDownload(data));
        }


        /// <summary>
        /// 削除ボタン処理
        /// </summary>
        /// <param name="sender">ボタン</param>
        /// <param name="e">イベントの引数</param>
        private void Control_Button_Delete_Click(object sender, RoutedEventArgs e) {
            // Same guard as download: playback stops first, and a busy worker makes the click do
            // nothing.
            this.StopPlayerTimer();

            if (this.bgWorker.IsBusy == true) {
                return;
            }

            // SDカードにあるものだけを対象にする
            List<IndexData> list = new List<IndexData>();
            // A single selected item is taken as is; with several, only items present on the SD
            // card are kept.
            if (this.Control_ListView_MovieList.SelectedItems.Count == 1) {
                list.Add(this.Control_ListView_MovieList.SelectedItem as IndexData);
            } else {
                for (int i = 0; i < this.Control_ListView_MovieList.Items.Count; i++) {
                    if (this.Control_ListView_MovieList.SelectedItems.Contains(this.Control_ListView_MovieList.Items[i])) {
                        IndexData indexData = this.Control_ListView_MovieList.Items[i] as IndexData;
                        // Items that exist only on the PC are dropped, since the delete acts on
                        // the SD card.
                        if (indexData.SdCardExist) {
                            list.Add(indexData);
                        }
                    }
                }
            }
            // If any item is not completely on the PC, deleting it from the card would leave no
            // full copy, so the user must confirm; Cancel returns before any progress UI is shown.
            if (list.FindAll(x => (x.PcExist != IndexData.DownloadedType.COMPLETE)).Count > 0) {
                if (SDCardMessageBox.ShowMessage((System.Windows.Application.Current as App).MsgBoxEx, SDCardMessageBox.MessageCode.Information_ConfirmDeleteSdData) == MessageBoxResult.Cancel) {
                    return;
                }
            }

            this.Control_ProgressControl_Progress.ProgressType = ProgressControl.Type.DeleteMovie;
            this.Control_ProgressControl_Progress.Visibility = Visibility.Visible;
            this.Control_Grid_PageDisable.Visibility = Visibility.Visible;
            // The delete job reports progress on a fixed 0 to 1000 scale.
            this.Control_ProgressControl_Progress.ProgressMaximum = 1000;

            BackgroundBaseData data = new BackgroundBaseData();

            data.SetData(BackgroundBaseData.DataType.INDEXDATALIST, list);
            data.SetData(BackgroundBaseData.DataType.MOVIELISTCONTROL, this.Control_ListView_MovieList);
            data.SetData(BackgroundBaseData.DataType.PROGRESSCONTROL, this.Control_ProgressControl_Progress);
            data.SetData(BackgroundBaseData.DataType.FILTERSETTING, this.filterSetting);
            data.SetData(BackgroundBaseData.DataType.SORTTYPE, this.sortType);
            data.SetData(BackgroundBaseData.DataType.SORTDIRECTION, this.sortDirection);

            // Runs on the same worker and shared handlers as download, told apart by the
            // BackgroundDelete argument.
            this.bgWorker.RunWorkerAsync(new BackgroundDelete(data));
        }
        #endregion
    }
}
