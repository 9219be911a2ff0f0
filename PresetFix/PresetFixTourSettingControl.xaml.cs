/*
 * A WPF control for editing an automatic preset tour. It offers three tour modes, a preset combo
 * box built from the preset list, and an ordered list of tour members (at most 20) with pause
 * times, edited through Add, Edit, Remove, Up and Down buttons. The host pushes data in through
 * CameraInformationCompleted (control right and pan/tilt/zoom limits), SetPresetList,
 * SetPresetFixTourInfo (the applied tour, kept as the baseline for change detection) and
 * TabChanged (the unsaved current preset and preview position). It reports back through delegates
 * for save-button state, operation-frame visibility, preview-frame position and preview. Wherever
 * a preset is needed, currentPreset.info replaces the presetInfoList entry when its index is the
 * one selected, and the movable-area limits decide which presets may be added, edited, previewed
 * or shown in black. SetPresetList must run before SetPresetFixTourInfo, because tour entries are
 * matched against the preset combo items it creates.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

using Selnevel.Common.NetWork.WVHttp;

namespace Selnevel.AdminTool.PresetFix
{
    /// <summary>
    /// PresetFixTourSettingControl.xaml の相互作用ロジック
    /// </summary>
    public partial class PresetFixTourSettingControl : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// カメラ情報で取得した際に必要なパラメータを列挙
        /// </summary>
        private enum CameraInfoParameter
        {
            // コントロール可否
            Control = 0,
            // パン最小
            PanMin,
            // パン最大
            PanMax,
            // チルト最小
            TiltMin,
            // チルト最大
            TiltMax,
            // ズーム最小
            ZoomMin,
            // ズーム最大
            ZoomMax,
            // ズームのデジタル補正を考慮した最大値
            ZoomLimitMax
        }

        /// <summary>
        /// パラメータ要求時に利用するパラメータの配列
        /// </summary>
        private readonly string[] cameraInfoParamList = {"s.control", "w.1.pan.min", "w.1.pan.max", "w.1.tilt.min", "w.1.tilt.max", "w.1.zoom.min", "w.1.zoom.max", "w.1.zoom.limit.max"};

        /// <summary>
        /// 取得したパラメータの受け取り用の配列用の型情報
        /// </summary>
        private readonly System.Type[] cameraInfoParamTypeList = {typeof(String), typeof(Int32), typeof(Int32), typeof(Int32), typeof(Int32), typeof(Int32), typeof(Int32), typeof(Int32)};

        /// <summary>
        /// プリセットツアー、及び、オートプリセットツアーに登録することのできる最大数
        /// </summary>
        private const Int32 MAXIMUM_PRESET_TOUR_ITEMS_COUNT = 20;

        /// <summary>
        /// 保存ボタンの活性・非活性状態を制御するデリゲートオブジェクト
        /// </summary>
        public PresetFixMasterControl.SetEnableSaveButtonDelegate SetEnableSaveButton = null;

        /// <summary>
        /// カメラから取得した最新の値を取得するデリゲートオブジェクト
        /// </summary>
        public PresetFixMasterControl.GetLastCameraInformationArrayDelegate GetLastCameraInformationArray = null;

        /// <summary>
        /// プリセット情報リストホルダー
        /// </summary>
        private PresetFixCommon.PTZCropInfo[] presetInfoList = null;

        /// <summary>
        /// プリセットツアー設定保持用
        /// </summary>
        private PresetFixTourInfo presetFixTourInfo = null;

        /// <summary>
        /// リストの表示可能数を算出するためのタイマー
        /// </summary>
        private System.Windows.Threading.DispatcherTimer itemCalcTimer = null;

        /// <summary>
        /// リストに表示することのできるアイテム数
        /// </summary>
        private Int32 listViewItemCount = 0;

        /// <summary>
        /// リストの表示可能数が算出済みか
        /// </summary>
        private Boolean isExistItemCalc = false;

        /// <summary>
        /// 現在のプリセットページの文字列
        /// </summary>
        private String presetTitle = String.Empty;

        /// <summary>
        /// オペフレーム表示設定用デリゲートオブジェクト
        /// </summary>
        public PresetFixMasterControl.SetOperationFrameVisibleDelegate SetOperationFrameVisible = null;

        /// <summary>
        /// カメラへ保存されていない設定中のPTZ情報
        /// </summary>
        private PresetFixCommon.CurrentPreset currentPreset = new PresetFixCommon.CurrentPreset();

        /// <summary>
        /// プリセットプレビュー時に使用するPTZデータの保持
        /// （テスト表示前の状態に戻すために利用）
        /// </summary>
        private PresetFixCommon.PTZCropInfo infoWhileImagePosition;

        /// <summary>
        /// プリセットプレビュー時に組み込みプレビュー用へ使用するPTZ用情報を保持しているデータを使用するためのデリゲートオブジェクト
        /// </summary>
        public PresetFixMasterControl.SetWholeImagePreviewFramePosition SetWholeImagePreviewFramePosition = null;

        /// <summary>
        /// 可動範囲のチェック結果を保持しているデータを保持する変数
        /// </summary>
        private PresetFixCommon.MovableAreaInfo movableAreaInfo = new PresetFixCommon.MovableAreaInfo();

        /// <summary>
        /// カメラ操作可能かどうか
        /// </summary>
        private Boolean isControlRight;

        /// <summary>
        /// プレビュー実行のデリゲートオブジェクト
        /// </summary>
        public PresetFixMasterControl.PreviewCameraDelegate DoPreview = null;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public PresetFixTourSettingControl()
        {
            // Must run first, because FindResource and every named control used below depend on
            // the loaded XAML.
            InitializeComponent();

            // Used as a format string with the 1-based preset number to build each preset combo
            // item's text in SetPresetList.
            presetTitle = (String)this.FindResource("Other_Preset");

            //ツアー名称設定用コンボボックスのアイテム追加
            System.Data.DataTable tourList = new System.Data.DataTable("AutoPresetTourList");
            // カラムの作成
            tourList.Columns.Add("Member", typeof(String));

            // 行の追加
            tourList.Rows.Add((String)this.FindResource("Other_AutoPresetTourNoUse"));
            // Row order defines the mode value: the selected index is compared with and written to
            // PresetTour, and index 0 (the first row) disables the settings panel in the mode
            // selection handler.
            tourList.Rows.Add((String)this.FindResource("Other_AutoPresetTourConnectedViewer"));
            tourList.Rows.Add((String)this.FindResource("Other_AutoPresetTourEveryTime"));

            // データの設定
            Control_ComboBox_PresetTour.ItemsSource = tourList.DefaultView;
            // Matches the single column name, so each DataRowView shows its text.
            Control_ComboBox_PresetTour.DisplayMemberPath = "Member";
            // Starts in the first mode until SetPresetFixTourInfo supplies the stored one.
            Control_ComboBox_PresetTour.SelectedIndex = 0;

            // 表示可能数算出用のタイマーオブジェクト生成及び、設定
            itemCalcTimer = new System.Windows.Threading.DispatcherTimer();
            // A 1 ms interval makes the timer poll on the dispatcher until the selected list
            // item's container has been laid out with a nonzero height.
            itemCalcTimer.Interval = TimeSpan.FromMilliseconds(1);
            // TimerTick stops the timer itself, and only once a height can be measured, so it
            // keeps ticking until then.
            itemCalcTimer.Tick += new EventHandler(TimerTick);
        }

        /// <summary>
        /// カメラ情報の取得完了時に、必要なパラメータを取り出して保持する
        /// </summary>
        /// <param name="cameraInfo">カメラ情報</param>
        public void CameraInformationCompleted(CameraInformation cameraInfo)
        {
            // Without the host delegate no values can be read, so the previous limits and control
            // right are kept.
            if (GetLastCameraInformationArray == null)
            {
                return;
            }

            CameraInformation.CameraOperator[] operators;
            // The values come back in the order of cameraInfoParamList, converted to the types in
            // cameraInfoParamTypeList, so index i matches CameraInfoParameter value i; the enum
            // and both arrays must stay aligned and the same length.
            Object[] values = GetLastCameraInformationArray.Invoke(cameraInfo, cameraInfoParamList, cameraInfoParamTypeList, out operators);

            for (Int32 i = 0; i < values.Length; ++i)
            {
                // A missing value leaves the previously stored field unchanged.
                if (values[i] == null)
                {
                    continue;
                }

                // Works because the enum values run from 0 to 7 in the same order as the parameter
                // names; any extra index falls into default and is ignored.
                switch ((CameraInfoParameter)i)
                {
                    case CameraInfoParameter.Control:
                        if (values[i] is String)
                        {
                            // True when the returned text contains "enabled" anywhere, as a
                            // substring match.
                            isControlRight = ((String)values[i]).Contains("enabled");
                        }
                        break;
                    // Each limit is stored only when it arrives as a boxed Int32; a value of any
                    // other type is skipped, like a null one.
                    case CameraInfoParameter.PanMin:
                        if (values[i] is Int32)
                        {
                            movableAreaInfo.PanMin = (Int32)values[i];
                        }
                        break;
                    case CameraInfoParameter.PanMax:
                        if (values[i] is Int32)
                        {
                            movableAreaInfo.PanMax = (Int32)values[i];
                        }
                        break;
                    case CameraInfoParameter.TiltMin:
                        if (values[i] is Int32)
                        {
                            movableAreaInfo.TiltMin = (Int32)values[i];
                        }
                        break;
                    case CameraInfoParameter.TiltMax:
                        if (values[i] is Int32)
                        {
                            movableAreaInfo.TiltMax = (Int32)values[i];
                        }
                        break;
                    case CameraInfoParameter.ZoomMin:
                        if (values[i] is Int32)
                        {
                            movableAreaInfo.ZoomMin = (Int32)values[i];
                        }
                        break;
                    case CameraInfoParameter.ZoomMax:
                        if (values[i] is Int32)
                        {
                            movableAreaInfo.ZoomMax = (Int32)values[i];
                        }
                        break;
                    // Stored separately from ZoomMax, so movableAreaInfo holds both zoom ceilings.
                    case CameraInfoParameter.ZoomLimitMax:
                        if (values[i] is Int32)
                        {
                            movableAreaInfo.ZoomLimitMax = (Int32)values[i];
                        }
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// プリセットリストを受取りGUIに反映
        /// </summary>
        /// <param name="presetList">プリセット情報リスト</param>
        public void SetPresetList(PresetFixCommon.PTZCropInfo[] presetList)
        {
            // A null list is ignored and the previous list stays in use.
            if (presetList == null)
            {
                return;
            }

            // Only the first call builds the combo items. Later calls keep the existing items and
            // swap in the data, so the item count stays that of the first list.
            if (presetInfoList == null)
            {
                // Items are numbered from 1, so combo index = preset number − 1. For example, 3
                // presets give items formatted with 1, 2 and 3, and preset 3 sits at index 2. This
                // mapping is used throughout.
                presetInfoList = presetList;

                // プリセットアイテムの作成
                for (Int32 num = 1; num <= presetList.Length; ++num)
                {
                    // コンボボックスを生成
                    Control_ComboBox_Preset.Items.Add(new ComboBoxItem(){ Content=String.Format(presetTitle, num) });
                }

                // コンボボックスのインデックス値の変更
                Control_ComboBox_Preset.SelectedIndex = 0;
            }
            else
            {
                // The array reference itself is kept; later lookups read from it by combo index.
                presetInfoList = presetList;

                // 表示位置を更新するため作り変える
                this.currentPreset = new PresetFixCommon.CurrentPreset();

                // With infoWhileImagePosition null, SetPreviewStatus takes the position from
                // presetInfoList rather than from currentPreset until TabChanged supplies one
                // again.
                this.infoWhileImagePosition = null;

                // Recolors the combo items against the new data before the frame and preview
                // states are recomputed from it.
                ChangeTourListCtrlColor();

                // Updates the operation frame from the newly selected preset data.
                ChangePreviewFrameStatus();

                // Sends the new position to the preview frame and updates the Preview button.
                SetPreviewStatus();
            }
        }

        /// <summary>
        /// プリセットコンボボックスのプリセット選択変更時の処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Control_ComboBox_Preset_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Each of these three calls reads the selected preset again, taking currentPreset.info
            // when the selected index equals currentPreset.index.
            SetPreviewStatus();

            SetButtonsStatus();

            ChangePreviewFrameStatus();
        }

        /// <summary>
        /// プリセットツアー情報を受取りGUIに反映
        /// </summary>
        /// <param name="info">プリセットツアー情報</param>
        public void SetPresetFixTourInfo(PresetFixTourInfo info)
        {
            // A null tour is ignored, so the previous baseline and list remain.
            if (info == null)
            {
                return;
            }

            // Kept as the baseline that IsInputEffectiveValueAndModificationSetting compares the
            // edited list and mode against.
            presetFixTourInfo = info;

            // 動作モードコンボボックスのインデックス変更
            Control_ComboBox_PresetTour.SelectedIndex = (Control_ComboBox_PresetTour.Items.Count <= presetFixTourInfo.PresetTour) ? 0 : presetFixTourInfo.PresetTour;

            // リストの中身を空にする
            Control_ListView_PresetTour.Items.Clear();

            // ツアー情報がnullでない場合
            if (presetFixTourInfo.TourSchedule != null)
            {
                // プリセットツアー情報の配列の数だけループ
                for (Int32 i = 0; i < presetFixTourInfo.TourSchedule.Length; ++i)
                {
                    // Null schedule slots are skipped, so they produce no list row.
                    if (presetFixTourInfo.TourSchedule[i] != null)
                    {
                        // プリセット番号を取得する
                        Int32 tourNumber = presetFixTourInfo.TourSchedule[i].PresetNumber - 1;

                        // コンボボックスの中身がわかるよう表示名称と登録するプリセット番号を入力したデータをリストに登録する
                        if ((Control_ComboBox_Preset.Items.Count > tourNumber) &&
                            (Control_ComboBox_Preset.Items[tourNumber] != null) &&
                            (((ComboBoxItem)Control_ComboBox_Preset.Items[tourNumber]).Content.ToString().Length > 0))
                        {
                            // The name is copied from the combo item so list rows match the preset
                            // combo. An entry whose number has no item is dropped: with 4 items,
                            // preset 5 gives tourNumber 4 and fails Count > 4.
                            PresetFixTourMember member = new PresetFixTourMember()
                            {
                                PresetName = ((ComboBoxItem)Control_ComboBox_Preset.Items[tourNumber]).Content.ToString(),
                                PresetNumber = presetFixTourInfo.TourSchedule[i].PresetNumber,
                                PauseTime = presetFixTourInfo.TourSchedule[i].PauseTime
                            };

                            // Round entries are shown with a pause of 1, whatever pause time was
                            // stored.
                            if (member.IsRound)
                            {
                                member.PauseTime = 1;
                            }

                            // Dropped entries make the list shorter than TourSchedule, and change
                            // detection then reports the length difference as a modification.
                            Control_ListView_PresetTour.Items.Add(member);
                        }
                    }
                }

                // アイテム数が表示可能数以内ならスクロールリストを先頭表示にする
                if (isExistItemCalc && 0 < Control_ListView_PresetTour.Items.Count && Control_ListView_PresetTour.Items.Count <= listViewItemCount)
                {
                    // Runs only after TimerTick has measured the visible count. For example, with
                    // room for 8 rows and 5 members, the list scrolls back to its first item.
                    Control_ListView_PresetTour.ScrollIntoView(Control_ListView_PresetTour.Items.GetItemAt(0));
                }
            }

            // ボタンのステータスを制御する
            SetButtonsStatus();
        }

        /// <summary>
        /// プリセットツアーリスト選択変更時の処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Control_ListView_PresetTour_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Selecting a member loads it back into the editors: the combo moves to preset number
            // − 1 and the slider takes its pause time, so Edit starts from the stored values.
            if (Control_ListView_PresetTour.SelectedItem != null)
            {
                Control_ComboBox_Preset.SelectedIndex = ((PresetFixTourMember)Control_ListView_PresetTour.SelectedItem).PresetNumber - 1;

                // The slider's own ValueChanged handler truncates this value to an integer.
                Control_Slider_PauseTime.Value = ((PresetFixTourMember)Control_ListView_PresetTour.SelectedItem).PauseTime;

                // リストの中で選択されているアイテムの個所までスクロールする
                Control_ListView_PresetTour.ScrollIntoView(Control_ListView_PresetTour.SelectedItem);

                // The first selection starts the measurement timer; once isExistItemCalc is set it
                // is never started again.
                if (!isExistItemCalc && (!itemCalcTimer.IsEnabled))
                {
                    itemCalcTimer.Start();                
                }
            }

            // Buttons and the operation frame are refreshed even when the selection was cleared.
            SetButtonsStatus();

            ChangePreviewFrameStatus();
        }

        /// <summary>
        /// カウントタイマー処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TimerTick(object sender, EventArgs e)
        {
            // リスト内の要素の高さ取得
            ListViewItem selectedItem = Control_ListView_PresetTour.ItemContainerGenerator.ContainerFromIndex(Control_ListView_PresetTour.SelectedIndex) as ListViewItem;
            // The container can be null before it is generated or laid out, which gives a height
            // of 0 and another tick.
            Double ctrlHeight = (selectedItem != null) ? selectedItem.ActualHeight : 0;
            
            // Leaves the timer running so the measurement is retried on the next tick.
            if (ctrlHeight <= 0)
            {
                return;
            }

            // Stopped only after a real height is found. Then (list height − header height) / item
            // height − 0.5 is truncated: a 300 list, a 25 header and 20 rows give 275 / 20 − 0.5 =
            // 13.25, so 13.
            itemCalcTimer.Stop();

            // スクロールリストのヘッダー部分の高さ取得し、
            // スクロールリストの高さから差し引き、それを要素の高さで除算し表示可能数を算出する
            listViewItemCount = (Int32)((Control_ListView_PresetTour.ActualHeight - Control_ListViewColumnHeader_PresetFix.ActualHeight) / ctrlHeight - 0.5);

            // 位置表示用カウント算出フラグ
            isExistItemCalc = true;
        }

        /// <summary>
        /// ボタンの活性・非活性の状態を制御する
        /// </summary>
        private void SetButtonsStatus()
        {
            // 上矢印ボタンの状態
            Control_Button_Up.IsEnabled = (Control_ListView_PresetTour.SelectedIndex > 0);

            // 下矢印ボタンの状態
            Control_Button_Down.IsEnabled = (Control_ListView_PresetTour.SelectedIndex <= -1) ? false : (!(Control_ListView_PresetTour.SelectedIndex == Control_ListView_PresetTour.Items.Count - 1));

            // 削除ボタンの状態
            Control_Button_Remove.IsEnabled = (Control_ListView_PresetTour.Items.Count <= 0) ? false : (Control_ListView_PresetTour.SelectedIndex <= -1) ? false : true;


            // 追加ボタンの状態
            if (!movableAreaInfo.IsFill)
            {
                // When the limits are not filled, Add is limited only by the 20-item cap.
                Control_Button_Add.IsEnabled = Control_ListView_PresetTour.Items.Count < MAXIMUM_PRESET_TOUR_ITEMS_COUNT;
            }
            else
            {
                // With limits known, the selected preset (or its unsaved currentPreset version)
                // must also lie inside the movable area before a member can be added.
                PresetFixCommon.PTZCropInfo info = (Control_ComboBox_Preset.SelectedIndex == currentPreset.index) ? currentPreset.info : presetInfoList[Control_ComboBox_Preset.SelectedIndex];

                Control_Button_Add.IsEnabled = (Control_ListView_PresetTour.Items.Count < MAXIMUM_PRESET_TOUR_ITEMS_COUNT) && IsIntoMovableArea(info);
            }

            // 編集ボタンの状態
            if (Control_ListView_PresetTour.SelectedIndex > -1)
            {
                // Edit needs a selected list row, and the preset in the combo box must be inside
                // the movable area.
                PresetFixCommon.PTZCropInfo info = (Control_ComboBox_Preset.SelectedIndex == currentPreset.index) ? currentPreset.info : presetInfoList[Control_ComboBox_Preset.SelectedIndex];

                Control_Button_Edit.IsEnabled = IsIntoMovableArea(info);
            }
            else
            {
                // Nothing is selected in the list, so there is nothing to replace.
                Control_Button_Edit.IsEnabled = false;
            }

            // 保存ボタンの活性・非活性の制御
            SetSaveButtonStatus();
        }

        /// <summary>
        /// リストの中で選択されているアイテムを上へ移動
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Control_Button_Up_Click(object sender, RoutedEventArgs e)
        {
            // リスト中で選択しているインデックスを取得
            Int32 selectedIndex = Control_ListView_PresetTour.SelectedIndex;

            // SetButtonsStatus keeps Up disabled at index 0, so on a click the target index
            // selectedIndex − 1 is at least 0.
            if (selectedIndex < 0 || Control_ListView_PresetTour.SelectedItem == null)
            {
                return;
            }

            // 選択されているインデックスの情報を取得
            PresetFixTourMember member = (PresetFixTourMember)Control_ListView_PresetTour.SelectedItem;

            // イベントを解除
            Control_ListView_PresetTour.SelectionChanged -= Control_ListView_PresetTour_SelectionChanged;

            // 選択インデックスを削除し1つ上のインデックスに再登録
            Control_ListView_PresetTour.Items.RemoveAt(selectedIndex);
            // The list handler is detached, so removing and reinserting the row does not run combo
            // and slider syncing or frame updates while it moves. For example, row 3 is removed,
            // inserted at 2 and selected at 2, and then the buttons are refreshed directly.
            Control_ListView_PresetTour.Items.Insert(selectedIndex - 1, member);

            // 動かした要素を選択状態にする
            Control_ListView_PresetTour.SelectedIndex = selectedIndex - 1;

            // 動かした要素を表示する
            Control_ListView_PresetTour.ScrollIntoView(Control_ListView_PresetTour.SelectedItem);

            // ボタンの状態制御
            SetButtonsStatus();           

            // イベント再設定
            Control_ListView_PresetTour.SelectionChanged += Control_ListView_PresetTour_SelectionChanged;

        }
        
        /// <summary>
        /// リストの中で選択されているアイテムを下へ移動
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Control_Button_Down_Click(object sender, RoutedEventArgs e)
        {
            // リスト中で選択しているインデックスを取得
            Int32 selectedIndex = Control_ListView_PresetTour.SelectedIndex;

            // The last row cannot move down, and an empty selection has nothing to move.
            if (selectedIndex < 0 || (selectedIndex == Control_ListView_PresetTour.Items.Count - 1) || Control_ListView_PresetTour.SelectedItem == null)
            {
                return;
            }

            // 選択されているインデックスの情報を取得
            PresetFixTourMember member = (PresetFixTourMember)Control_ListView_PresetTour.SelectedItem;

            // イベントを解除
            Control_ListView_PresetTour.SelectionChanged -= Control_ListView_PresetTour_SelectionChanged;

            // 選択インデックスを削除し1つ下のインデックスに再登録
            Control_ListView_PresetTour.Items.RemoveAt(selectedIndex);
            // Mirrors the Up move: row 2 is removed, reinserted at 3 and selected there while the
            // handler is detached.
            Control_ListView_PresetTour.Items.Insert(selectedIndex + 1, member);

            // 動かした要素を選択状態にする
            Control_ListView_PresetTour.SelectedIndex = selectedIndex + 1;

            // 動かした要素を表示する
            Control_ListView_PresetTour.ScrollIntoView(Control_ListView_PresetTour.SelectedItem);

            // ボタンの状態制御
            SetButtonsStatus();

            // イベント再設定
            Control_ListView_PresetTour.SelectionChanged += Control_ListView_PresetTour_SelectionChanged;
        }

        /// <summary>
        /// 指定しているインデックスの要素を削除
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Control_Button_Remove_Click(object sender, RoutedEventArgs e)
        {
            // Removal does not touch the combo box or slider values.
            int index = Control_ListView_PresetTour.SelectedIndex;

            // No row is selected, so there is nothing to remove.
            if (index < 0)
            {
                return;
            }

            // 選択されているインデックスを削除
            Control_ListView_PresetTour.Items.RemoveAt(index);

            // 同じ位置の要素を選択し、なければ末尾の要素を選択する
            if(index < Control_ListView_PresetTour.Items.Count)
            {
                // The row that moved up into the removed position becomes the new selection.
                Control_ListView_PresetTour.SelectedIndex = index;
            }
            else
            {
                // With 3 rows, removing index 2 selects 1. Removing the only row gives −1, which
                // clears the selection and disables Up, Down, Remove and Edit.
                Control_ListView_PresetTour.SelectedIndex = Control_ListView_PresetTour.Items.Count - 1;
            }
            
            // ボタンの状態制御
            SetButtonsStatus();

        }

        /// <summary>
        /// GUIで設定中のプリセットツアー情報をリストへ追加
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Control_Button_Add_Click(object sender, RoutedEventArgs e)
        {
            // Buttons are not refreshed directly here; selecting the new last row raises the
            // list's SelectionChanged handler, which refreshes them.
            PresetFixTourMember member = GetCurrentPresetTourMemberSetting();
            // Null means no preset is selected or the pause time is negative, so nothing is added.
            if (member == null)
            {
                return;
            }

            // プリセットツアー登録リストに追加
            Control_ListView_PresetTour.Items.Add(member);

            // 追加した要素を選択状態にする
            Control_ListView_PresetTour.SelectedIndex = Control_ListView_PresetTour.Items.Count - 1;
        }

        /// <summary>
        /// 選択されているアイテムを編集する
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Control_Button_Edit_Click(object sender, RoutedEventArgs e)
        {
            // Edit replaces the selected row, so a selection is required.
            Int32 selectedIndex = Control_ListView_PresetTour.SelectedIndex;
            if (selectedIndex < 0)
            {
                return;
            }

            // The replacement is built from the current combo box and slider values.
            PresetFixTourMember member = GetCurrentPresetTourMemberSetting();
            if (member == null)
            {
                return;
            }

            // 選択先を削除し、再登録
            Control_ListView_PresetTour.Items.RemoveAt(selectedIndex);
            // Inserted at the same position, so the tour order is kept.
            Control_ListView_PresetTour.Items.Insert(selectedIndex, member);
            // Reselects the row, because RemoveAt clears the selection.
            Control_ListView_PresetTour.SelectedIndex = selectedIndex;
        }

        /// <summary>
        /// ユーザーの入力された現在のタイトル情報、プリセット番号、待機秒数情報などを
        /// PresetFixTourMember型で返す
        /// </summary>
        /// <returns>タイトル情報、プリセット番号、待機秒数情報</returns>
        private PresetFixTourMember GetCurrentPresetTourMemberSetting()
        {
            // プリセットが選択されていない場合はリターン
            if (Control_ComboBox_Preset.SelectedIndex < 0)
            {
                // Without a preset there is no number to store.
                return null;
            }

            // 待機秒数が負の値は有り得ないので実行を中止
            if ((Int32)Control_Slider_PauseTime.Value < 0)
            {
                // The cast truncates the slider value, so a value between −1 and 0 becomes 0 and
                // is accepted.
                return null;
            }

            // プリセットの表示名称、プリセット番号、時刻を格納して返す
            PresetFixTourMember preset = new PresetFixTourMember()
            {
                PresetName = Control_ComboBox_Preset.Text,
                PresetNumber = Control_ComboBox_Preset.SelectedIndex + 1,
                PauseTime = (Int32)Control_Slider_PauseTime.Value
            };

            // The name is the combo's displayed text and the number is the 1-based preset number.
            return preset;
        }

        /// <summary>
        /// プリセットツアーモード変更処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Control_ComboBox_PresetTour_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // オートプリセットツアーモードが選択されていない場合はオブジェクトにアクセスできないようにする
            Control_StackPanel_PresetSettingMain.IsEnabled = (Control_ComboBox_PresetTour.SelectedIndex != 0);

            // ボタンのステータスを制御する
            SetButtonsStatus();
        }

        /// <summary>
        /// スライダーの値が変更時に値を整数に丸める
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Control_Slider_PauseTime_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Truncates, for example 4.7 to 4. Setting Value raises ValueChanged again with an
            // integral value, which then writes the same value, so the loop stops.
            this.Control_Slider_PauseTime.Value = (Int32)e.NewValue;
        }

        /// <summary>
        /// コンボボックスの選択位置より、設定値が入力されていればそれを返し、なければデータを取得して返す
        /// </summary>
        /// <returns>コンボボックスにて選択しているプリセットの設定値</returns>
        public PresetFixCommon.PTZCropInfo GetCurrentPresetInfo()
        {
            // −1 means no preset is selected, and the result is null.
            if (Control_ComboBox_Preset.SelectedIndex > -1)
            {
                // The unsaved settings for this index take priority over the stored list.
                if (Control_ComboBox_Preset.SelectedIndex == currentPreset.index)
                {
                    // This may be a preset that has not yet been saved to the camera.
                    return currentPreset.info;
                }
                else if ((presetInfoList != null) && (presetInfoList.Length > Control_ComboBox_Preset.SelectedIndex))
                {
                    // The bounds check keeps an index past the end of the list from being read.
                    return presetInfoList[Control_ComboBox_Preset.SelectedIndex];
                }
            }

            // Null if nothing is selected, or if the list is missing or too short.
            return null;
        }

        /// <summary>
        /// この用途の保存ボタン制御用のデリゲートオブジェクトにフラグを渡す
        /// </summary>
        private void SetSaveButtonStatus()
        {
            // Without a host delegate the save button state is not reported.
            if (SetEnableSaveButton != null)
            {
                // Passes the change-detection result as the second argument.
                SetEnableSaveButton.Invoke(false, IsInputEffectiveValueAndModificationSetting());
            }
        }
        
        /// <summary>
        /// 設定されている情報が適用中の設定と差があるかを判定する
        /// </summary>
        /// <returns>差がある場合は真、ない場合は偽を返す</returns>
        private Boolean IsInputEffectiveValueAndModificationSetting()
        {
            // Without a baseline no change is reported.
            if (presetFixTourInfo == null)
            {
                return false;
            }

            // モードの変更が存在するか
            if (presetFixTourInfo.PresetTour != Control_ComboBox_PresetTour.SelectedIndex)
            {
                // A different mode alone counts as a change.
                return true;
            }

            // No stored schedule means any row in the list is a change.
            if (presetFixTourInfo.TourSchedule == null)
            {
                // 受取ったスケジュールフィールドがnullで登録リストが1つ以上存在するか
                if (Control_ListView_PresetTour.Items.Count > 0)
                {
                    // Any row added when nothing was stored counts as a change.
                    return true;
                }
            }
            else
            {
                // 要素数に差があるか調べる
                if (presetFixTourInfo.TourSchedule.Length != Control_ListView_PresetTour.Items.Count)
                {
                    // Equal counts are required below, because rows are compared to schedule slots
                    // by position.
                    return true;
                }

                // 各要素を確認し、内容に差異があるかチェックする
                for (Int32 i = 0; i < presetFixTourInfo.TourSchedule.Length; ++i)
                {
                    // Null slots are skipped in the comparison but still count toward Length
                    // above.
                    if (presetFixTourInfo.TourSchedule[i] != null)
                    {
                        // Row i is compared with slot i, so reordering with Up or Down is
                        // detected.
                        PresetFixTourMember member = (PresetFixTourMember)Control_ListView_PresetTour.Items.GetItemAt(i);
                        // A stored entry that is round or sets DoChangeMoveSpeed counts as
                        // modified, whatever the list holds.
                        if ((presetFixTourInfo.TourSchedule[i].PresetNumber != member.PresetNumber) ||
                            (presetFixTourInfo.TourSchedule[i].PauseTime != member.PauseTime) ||
                            (presetFixTourInfo.TourSchedule[i].IsRound != false) ||
                            (presetFixTourInfo.TourSchedule[i].DoChangeMoveSpeed))
                        {
                            // The first difference found ends the scan.
                            return true;
                        }
                    }
                }
            }
            // Same mode, same count and matching entries mean no change to save.
            return false;
        }

        /// <summary>
        /// GUIに表示中のプリセットツアーを取得し、それぞれをPresetFixTourInfo型に保存し返す
        /// </summary>
        /// <returns>保存中プリセットツアー設定</returns>
        public PresetFixTourInfo GetCurrentPresetTourInfo()
        {
            // This local shadows the field, so the baseline stays unchanged until the host passes
            // a new one to SetPresetFixTourInfo.
            PresetFixTourInfo presetFixTourInfo = new PresetFixTourInfo();

            // 現在のプリセットツアー情報を更新
            presetFixTourInfo.PresetTour = Control_ComboBox_PresetTour.SelectedIndex;

            // リストの要素をそれぞれスケジュールフィールドに入力し返す
            if (Control_ListView_PresetTour.Items.Count > 0)
            {
                // ツアーリストの数だけ領域を確保する
                presetFixTourInfo.TourSchedule = new PresetFixTourMember[Control_ListView_PresetTour.Items.Count];

                // The array holds the same member objects that are in the list, in display order.
                for (Int32 i = 0; i < Control_ListView_PresetTour.Items.Count; ++i)
                {
                    presetFixTourInfo.TourSchedule[i] = (PresetFixTourMember)Control_ListView_PresetTour.Items.GetItemAt(i);
                }
            }
            // With an empty list, TourSchedule keeps the value the new instance starts with.
            return presetFixTourInfo;
        }

        /// <summary>
        /// プリセット用コンボボックスの項目の表示を制御する
        /// </summary>
        private void ChangeTourListCtrlColor()
        {
            // Without movable-area limits the item colors are left as they are.
            if (!movableAreaInfo.IsFill)
            {
                return;
            }
            
            // Combo item i matches preset i, so the two collections are walked together.
            for (Int32 i = 0; i < presetInfoList.Length; ++i)
            {
                // Black by default; it is replaced only when the preset is out of range.
                Brush color = Brushes.Black;

                // 保存情報と現在の設定中のものとを比較して判定する
                PresetFixCommon.PTZCropInfo info = (currentPreset.index == i) ? currentPreset.info : presetInfoList[i];

                // Uses the unsaved currentPreset data for its index, so edits made on another tab
                // are reflected.
                if (!IsIntoMovableArea(info))
                {
                    // Gray marks presets that Add, Edit and Preview will not accept.
                    color = Brushes.Gray;
                }

                ((ComboBoxItem)Control_ComboBox_Preset.Items[i]).Foreground = color;
            }
        }

        /// <summary>
        /// オペフレームのカーソル色の変更を制御する
        /// </summary>
        private void ChangePreviewFrameStatus()
        {
            // Starts hidden; it is shown only when the selected preset is inside the movable area.
            Boolean isSet = false;

            // The same currentPreset-over-list choice as in SetButtonsStatus, made for the
            // selected index.
            PresetFixCommon.PTZCropInfo info = (currentPreset.index == Control_ComboBox_Preset.SelectedIndex) ? currentPreset.info : presetInfoList[Control_ComboBox_Preset.SelectedIndex];

            // The pan, tilt and zoom ranges are all checked through IsIntoMovableArea.
            if (IsIntoMovableArea(info))
            {
                isSet = true;
            }

            // Without a host delegate the result is computed but not reported.
            if (SetOperationFrameVisible != null)
            {
                // Passes true to show the operation frame for an in-range preset.
                SetOperationFrameVisible.Invoke(isSet);
            }
        }

        /// <summary>
        /// 指定したPTZ情報が可動範囲内にあるかを判定する
        /// </summary>
        private Boolean IsIntoMovableArea(PresetFixCommon.PTZCropInfo info)
        {
            // All three axes must be inside their ranges; the checks stop at the first failure.
            return movableAreaInfo.IsRangeInside(info.Pan, PresetFixCommon.MovableAreaInfo.Mode.PAN) &&
                movableAreaInfo.IsRangeInside(info.Tilt, PresetFixCommon.MovableAreaInfo.Mode.TILT) &&
                movableAreaInfo.IsRangeInside(info.Zoom, PresetFixCommon.MovableAreaInfo.Mode.ZOOM);
        }

        /// <summary>
        /// 組み込みプレビュー用のデータを取得して
        /// プリセットプレビュー用のデリゲートオブジェクトへ設定
        /// </summary>
        private void SetPreviewStatus()
        {
            // PTZデータ受け取り用インスタンス作成
            PresetFixCommon.PTZCropInfo info = new PresetFixCommon.PTZCropInfo();

            // Stays false with no selection, which keeps the Preview button disabled.
            Boolean status = false;

            // −1 means no preset is selected, so the default info is sent unchanged.
            if (Control_ComboBox_Preset.SelectedIndex > -1)
            {
                // currentPreset is used only when limits are known, it belongs to the selected
                // index, and TabChanged has supplied a preview position.
                Boolean isSet = (movableAreaInfo.IsFill && Control_ComboBox_Preset.SelectedIndex == currentPreset.index && infoWhileImagePosition != null && currentPreset.info != null) ? true : false;

                if (isSet)
                {
                    // Copied into a new instance, so the delegate never receives the stored preset
                    // object itself.
                    info.Copy(currentPreset.info);
                }
                else if (presetInfoList != null && presetInfoList[Control_ComboBox_Preset.SelectedIndex] != null)
                {
                    // Falls back to the saved preset when no usable unsaved data applies.
                    info.Copy(presetInfoList[Control_ComboBox_Preset.SelectedIndex]);
                }

                // If neither source had data, the default info is what gets tested.
                status = IsIntoMovableArea(info);
            }

            // Called even with nothing selected, in which case the default info is sent.
            if (SetWholeImagePreviewFramePosition != null)
            {
                // Moves the whole-image preview frame to the chosen preset's position.
                SetWholeImagePreviewFramePosition.Invoke(info);
            }

            // プレビューボタンの状態
            Control_Button_Preview.IsEnabled = status;
        }

        /// <summary>
        /// プレビューボタンクリック時の動作
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Control_Button_Preview_Click(object sender, RoutedEventArgs e)
        {
            // The preview itself is carried out by the host through this delegate.
            if (DoPreview != null)
            {
                // Called only when the host has assigned the delegate.
                DoPreview.Invoke();
            }
        }

        /// <summary>
        /// プリセットツアー時間の入力が終了したらスライダーにはみ出さないよう最終設定を行う
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Control_Commoncontrol_PauseTimeNumericTextBox_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // If TryParse fails, val stays 0 and is then clamped into the slider's range.
            Int32 val = 0;
            // Text that is not a number parses as 0, which the clamp then raises to Minimum when
            // Minimum is positive.
            Int32.TryParse(Control_Commoncontrol_PauseTimeNumericTextBox.Text, out val);

            // スライダーの表示範囲以上になったら変更
            val = Math.Max(val, (Int32)Control_Slider_PauseTime.Minimum);
            // Text above Maximum becomes Maximum, and text below Minimum becomes Minimum.
            val = Math.Min(val, (Int32)Control_Slider_PauseTime.Maximum);

            // 表示範囲以上の値になっていても、ここで強制的に表示範囲内上限値を入力する
            Control_Commoncontrol_PauseTimeNumericTextBox.Text = val.ToString();
        }

        /// <summary>
        /// 親パレットのタブが変更された際ないずれかのデリゲート経由で通知処理を受け取る
        /// </summary>
        /// <param name="presetInfo">該当タブのプリセット情報用データ</param>
        /// <param name="previewPositionInfo">オペレーションパネル上のプリセットプレビュー表示用データ</param>
        public void TabChanged(PresetFixCommon.CurrentPreset presetInfo, PresetFixCommon.PTZCropInfo previewPositionInfo)
        {
            // Stores the host's object, which carries the unsaved preset and its combo index.
            this.currentPreset = presetInfo;

            // A non-null value here lets SetPreviewStatus use currentPreset instead of the stored
            // list.
            this.infoWhileImagePosition = previewPositionInfo;

            // Runs first so the preview frame and Preview button reflect the new data.
            SetPreviewStatus();

            // Recolors the combo items using the new unsaved preset.
            ChangeTourListCtrlColor();

            // Updates the operation frame for the selected preset.
            ChangePreviewFrameStatus();

            // Runs last so Add, Edit and the save state use all the new values.
            SetButtonsStatus();
        }
    }
}
