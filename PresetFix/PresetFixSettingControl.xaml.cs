/*
 * A WPF user control that edits one pan/tilt/zoom preset at a time, chosen from a list of presets
 * plus a home position. Camera readings arrive through CameraInformationCompleted, which stores
 * the live position and the camera's movable range, while SetPresetList supplies the stored
 * presets. Edits go into the working copy CurrentPreset.info, which is compared against the stored
 * entry to decide whether saving is required and whether preview is allowed. The host is reached
 * only through the public delegate fields. Positions are held as integers in hundredths and are
 * shown or range-checked after dividing by 100. SetPresetList must run before the other handlers,
 * because they index presetInfoList.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Selnevel.Common.NetWork.WVHttp;
using Selnevel.Common.Tools;

namespace Selnevel.AdminTool.PresetFix
{
    /// <summary>
    /// PresetFixSetting.xaml の相互作用ロジック
    /// </summary>
    public partial class PresetFixSettingControl : UserControl
    {
        /// <summary>
        /// 保存処理を通知する
        /// </summary>
        /// <param name="saveType">自動保存の場合はnull ユーザーによる個別/一括保存の場合はbool（true:個別,false:一括)</param>
        public delegate void SavePresetSettingDelegate(bool? saveType);
        public PresetFixMasterControl.GetLastCameraInformationArrayDelegate GetLastCameraInformationArray;
        public SavePresetSettingDelegate SavePresetSetting;
        /// <summary>
        /// カメラ設定取得用要素配列
        /// この順番のまま作られてくるはず
        /// </summary>
        private enum CameraInfoParameter
        {
            Control,
            Pan,
            PanMin,
            PanMax,
            Tilt,
            TiltMin,
            TiltMax,
            Zoom,
            ZoomMin,
            ZoomMax,
            ZoomLimitMax,
        }
        /// <summary>
        /// The camera names here, the types below and the CameraInfoParameter enum are parallel
        /// arrays, because index i is cast to the enum. A new parameter must be added at the same
        /// position in all three; for example, index 7 is "w.1.zoom", read as int, handled as Zoom.
        /// </summary>
        private string[] cameraInfoParameterList = new string[] { "s.control", "w.1.pan", "w.1.pan.min", "w.1.pan.max", "w.1.tilt", "w.1.tilt.min", "w.1.tilt.max", "w.1.zoom", "w.1.zoom.min", "w.1.zoom.max", "w.1.zoom.limit.max" };
        /// <summary>
        /// Current positions are read as int in hundredths. Range bounds are read as double and
        /// divided by 100 when they are stored.
        /// </summary>
        private Type[] cameraInfoParametersType = new Type[] { typeof(string), typeof(int), typeof(double), typeof(double), typeof(int), typeof(double), typeof(double), typeof(int), typeof(double), typeof(double), typeof(double) };
        /// <summary>
        /// Stored presets from the last SetPresetList call. An index equal to its Length means the
        /// home position, which is the last combo box row.
        /// </summary>
        private PresetFixCommon.PTZCropInfo[] presetInfoList;/// <summary>PresetSetting共通</summary>
        private PresetFixCommon.HomeInfo homeInfo;
        /// <summary>
        /// Movable range in display units (raw value / 100). It is filled piece by piece as
        /// readings arrive, and IsFill gates the preview button check.
        /// </summary>
        private PresetFixCommon.MovableAreaInfo movableAreaInfo = new PresetFixCommon.MovableAreaInfo();
        /// <summary>
        /// Combo box index plus the working copy being edited. Changes stay here until the host
        /// saves.
        /// </summary>
        public PresetFixCommon.CurrentPreset CurrentPreset = new PresetFixCommon.CurrentPreset();
        /// <summary>
        /// Latest live camera position in hundredths. It reaches the preset only when the
        /// get-parameter or register button is clicked.
        /// </summary>
        private PresetFixCommon.PTZCropInfo nowPresetInfo = new PresetFixCommon.PTZCropInfo();/// <summary>UserControl独自</summary>
        /// <summary>
        /// The combo box rows are built only on the first SetPresetList call, so later calls keep
        /// the user's selection.
        /// </summary>
        private bool isFirstExecute = true;
        public PresetFixMasterControl.SetEnableSaveButtonDelegate SetEnableSaveButton;
        /// <summary>
        /// Set when button states were computed before the range was complete, so that
        /// CameraInformationCompleted recomputes them once the range is known.
        /// </summary>
        private bool doUpdateSaveButtonAndPreviewButtonStatus;
        private bool isControlRight;
        
        public PresetFixSettingControl()
        {
            this.InitializeComponent();

            //言語がEnglishの場合、プリセット名（多言語）を削除する
            string cul = "en";
            try
            {
                cul = System.Threading.Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName;
            }
            catch
            {
            }
            if (cul == "en")
            {
                Control_StackPanel_PresetNameMLGroup.Visibility = Visibility.Collapsed;
            }
        }
        /// <summary>
        /// PanTiltZoom値が取得できているか
        /// </summary>
        private bool IsCameraSettingCompleted
        {
            get
            {
                // An empty label means the value is unknown. SetPTZValue writes an empty string
                // for int.MinValue.
                return !string.IsNullOrEmpty((string)Control_Label_PanValue.Content)
                    && !string.IsNullOrEmpty((string)Control_Label_TiltValue.Content)
                    && !string.IsNullOrEmpty((string)Control_Label_ZoomValue.Content);
            }
        }
        /// <summary>
        /// Does nothing until the host sets GetLastCameraInformationArray. Each call may update
        /// only some fields, and entries that come back null keep their previous values.
        /// </summary>
        public void CameraInformationCompleted(CameraInformation cameraInfo)
        {
            if (GetLastCameraInformationArray == null)
            {
                return;
            }

            CameraInformation.CameraOperator[] errors;
            object[] values = GetLastCameraInformationArray.Invoke(cameraInfo, cameraInfoParameterList, cameraInfoParametersType, out errors);
            // Records whether any pan, tilt or zoom bound arrived in this call. ZoomLimitMax alone
            // does not count.
            bool isConvertedMinMax = false;

            for (int i = 0; i < values.Length; i++)
            {
                if (values[i] != null)
                {
                    // This cast is valid only while the enum values 0 to 10 match the positions in
                    // cameraInfoParameterList.
                    switch ((CameraInfoParameter)i)
                    {
                        case CameraInfoParameter.Control:
                            if (values[i] is string)
                            {
                                // Any "s.control" text that contains "enabled" sets the flag;
                                // other text clears it.
                                isControlRight = ((string)values[i]).Contains("enabled");
                            }
                            break;
                        case CameraInfoParameter.Pan:
                            if (values[i] is int)
                            {
                                nowPresetInfo.Pan = (int)values[i];
                            }
                            break;
                        case CameraInfoParameter.PanMin:
                            if (values[i] is double)
                            {
                                // Example: a raw bound of -17000.0 is stored as -170.
                                movableAreaInfo.PanMin = (double)values[i] / 100;
                                isConvertedMinMax = true;
                            }
                            break;
                        case CameraInfoParameter.PanMax:
                            if (values[i] is double)
                            {
                                movableAreaInfo.PanMax = (double)values[i] / 100;
                                isConvertedMinMax = true;
                            }
                            break;
                        case CameraInfoParameter.Tilt:
                            if (values[i] is int)
                            {
                                nowPresetInfo.Tilt = (int)values[i];
                            }
                            break;
                        case CameraInfoParameter.TiltMin:
                            if (values[i] is double)
                            {
                                movableAreaInfo.TiltMin = (double)values[i] / 100;
                                isConvertedMinMax = true;
                            }
                            break;
                        case CameraInfoParameter.TiltMax:
                            if (values[i] is double)
                            {
                                movableAreaInfo.TiltMax = (double)values[i] / 100;
                                isConvertedMinMax = true;
                            }
                            break;
                        case CameraInfoParameter.Zoom:
                            if (values[i] is int)
                            {
                                nowPresetInfo.Zoom = (int)values[i];
                            }
                            break;
                        case CameraInfoParameter.ZoomMin:
                            if (values[i] is double)
                            {
                                movableAreaInfo.ZoomMin = (double)values[i] / 100;
                                isConvertedMinMax = true;
                            }
                            break;
                        case CameraInfoParameter.ZoomMax:
                            if (values[i] is double)
                            {
                                movableAreaInfo.ZoomMax = (double)values[i] / 100;
                                isConvertedMinMax = true;
                            }
                            break;
                        case CameraInfoParameter.ZoomLimitMax:
                            if (values[i] is double)
                            {
                                movableAreaInfo.ZoomLimitMax = (double)values[i] / 100;
                            }
                            break;
                    }
                }
            }

            // A deferred refresh that runs at most once per request: the flag is cleared first,
            // and SetSaveButtonAndPreviewButtonStatus sets it again only if the range is still
            // incomplete.
            if (isConvertedMinMax && doUpdateSaveButtonAndPreviewButtonStatus && movableAreaInfo.IsFill)
            {
                doUpdateSaveButtonAndPreviewButtonStatus = false;
                SetSaveButtonAndPreviewButtonStatus();
            }
        }

        /// <summary>
        /// If either argument is null, the call is ignored and the previous list and home are kept.
        /// </summary>
        public void SetPresetList(PresetFixCommon.PTZCropInfo[] list, PresetFixCommon.HomeInfo home)
        {
            if (list == null || home == null)
            {
                return;
            }
            presetInfoList = list;
            homeInfo = home;
            if (isFirstExecute)
            {
                isFirstExecute = false;

                DataTable tb = new DataTable("PresetList");
                tb.Columns.Add("Member", typeof(string));
                string preset = (string)this.FindResource("Other_Preset");
                // Builds one numbered row per preset using the format resource, then the home row
                // last. Example: 4 presets give rows 0 to 3, and home is row 4, which equals
                // list.Length.
                for (int i = 1; i <= list.Length; i++)
                {
                    tb.Rows.Add(string.Format(preset, i));
                }
                string homePosition = (string)this.FindResource("Other_HomePosition");
                tb.Rows.Add(homePosition);

                // The DataTable is bound through its IListSource view, and each row shows its
                // "Member" column.
                Control_ComboBox_Preset.ItemsSource = ((System.ComponentModel.IListSource)tb).GetList();
                Control_ComboBox_Preset.DisplayMemberPath = "Member";
                // The index is set to 0 before SelectedIndex, so the SelectionChanged handler sees
                // matching indexes and returns early without prompting.
                CurrentPreset.index = 0;
                Control_ComboBox_Preset.SelectedIndex = 0;
            }
            // On later calls the current selection is kept, and the working copy is reloaded from
            // the new list, which drops any unsaved edits.
            CurrentPreset.index = Control_ComboBox_Preset.SelectedIndex;
            CurrentPreset.info.Copy(Control_ComboBox_Preset.SelectedIndex < presetInfoList.Length ? presetInfoList[CurrentPreset.index] : homeInfo);
            SetWholeImagePreviewFramePosition(CurrentPreset.info);

            SetStatusByCurrentPresetInfo(true);
            SetSaveButtonAndPreviewButtonStatus();
        }
        /// <summary>
        /// 編集しているかどうか
        /// </summary>
        private bool IsEditingPreset
        {
            get
            {
                // True when the working copy differs from the stored entry for the current index,
                // or from the home info when the index equals the list length.
                return !CurrentPreset.info.Equals(CurrentPreset.index < presetInfoList.Length ? presetInfoList[CurrentPreset.index] : homeInfo);
            }
        }

        /// <summary>
        /// プリセット番号選択変更時
        /// </summary>
        private void Control_ComboBox_Preset_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Setting SelectedIndex back below raises this event again. This check makes that
            // re-entry return at once.
            if (Control_ComboBox_Preset.SelectedIndex == CurrentPreset.index)
            {
                return;
            }

            // Asks for confirmation only when both change checks report edits. Cancel restores the
            // previous row and keeps the edits.
            if (IsEditingPreset && !isEqualCurrentPresetInfo() &&
                MessageBoxResult.Cancel == PresetFixMessageBox.ShowMessage((App.Current as App).MsgBoxEx, PresetFixMessageBox.MessageCode.Information_PresetSettingChanged, Control_ComboBox_Preset.Text))
            {
                Control_ComboBox_Preset.SelectedIndex = CurrentPreset.index;
                return;
            }

            CurrentPreset.index = Control_ComboBox_Preset.SelectedIndex;
            // Accepting the change discards the edits and loads the stored values of the new row
            // into the working copy.
            CurrentPreset.info.Copy(CurrentPreset.index < presetInfoList.Length ? presetInfoList[CurrentPreset.index] : homeInfo);

            SetStatusByCurrentPresetInfo(true);
            SetSaveButtonAndPreviewButtonStatus();
        }


        /// <summary>
        /// プリセット選択などで保存ボタン、プレビューボタンの活性状態を決める関数
        /// </summary>
        private void SetSaveButtonAndPreviewButtonStatus()
        {
            // Without a host callback, neither the save state nor the preview button is updated.
            if (SetEnableSaveButton == null)
            {
                return;
            }

            // When camera values are shown, saving is required if a name was entered or viewer use
            // is off. Otherwise saving is required only when the preset was fully cleared (not
            // applied and both names empty), as happens after the delete button.
            bool mustSave = false;
            if (!isEqualCurrentPresetInfo())
            {
                if (IsCameraSettingCompleted)
                {
                    if (!string.IsNullOrEmpty(CurrentPreset.info.PresetName) || !CurrentPreset.info.IsApply)
                    {
                        mustSave = true;
                    }
                }
                else
                {
                    if (CurrentPreset.info.IsApply == false && string.IsNullOrEmpty(CurrentPreset.info.PresetName) && string.IsNullOrEmpty(CurrentPreset.info.PresetNameML))
                    {
                        mustSave = true;
                    }

                }
            }

            SetEnableSaveButton(true, mustSave);

            if (movableAreaInfo.IsFill)
            {
                // Preview requires known labels and each stored value, divided by 100, to lie in
                // range. Example: Pan 4500 is checked as 45 against PanMin and PanMax.
                Control_Button_Preview.IsEnabled =  IsCameraSettingCompleted && movableAreaInfo.IsRangeInside((double)CurrentPreset.info.Pan / 100, PresetFixCommon.MovableAreaInfo.Mode.PAN) && movableAreaInfo.IsRangeInside((double)CurrentPreset.info.Tilt / 100, PresetFixCommon.MovableAreaInfo.Mode.TILT) && movableAreaInfo.IsRangeInside((double)CurrentPreset.info.Zoom / 100, PresetFixCommon.MovableAreaInfo.Mode.ZOOM);
            }
            else
            {
                // The range is incomplete, so preview stays off until CameraInformationCompleted
                // fills it and calls back here.
                doUpdateSaveButtonAndPreviewButtonStatus = true;
                Control_Button_Preview.IsEnabled = false;
            }
        }

        /// <summary>
        /// 表示中の設定と現在のプリセット設定が同じか
        /// </summary>
        /// <returns></returns>
        private bool isEqualCurrentPresetInfo()
        {
            // Defaults to true, so with no list or no valid index nothing counts as changed.
            bool equal = true;
            if((CurrentPreset.info !=null) && (CurrentPreset.index != int.MinValue) && presetInfoList != null){
                if (CurrentPreset.index < presetInfoList.Length)
                {
                    equal = CurrentPreset.info.IsApply == presetInfoList[CurrentPreset.index].IsApply
                        && CurrentPreset.info.PresetName == presetInfoList[CurrentPreset.index].PresetName
                        && CurrentPreset.info.PresetNameML == presetInfoList[CurrentPreset.index].PresetNameML
                        && CurrentPreset.info.Pan == presetInfoList[CurrentPreset.index].Pan
                        && CurrentPreset.info.Tilt == presetInfoList[CurrentPreset.index].Tilt
                        && CurrentPreset.info.Zoom == presetInfoList[CurrentPreset.index].Zoom;
                }
                else
                {
                    // The home row compares only pan, tilt and zoom, because its name and apply
                    // controls are disabled.
                    equal = CurrentPreset.info.Pan == homeInfo.Pan && CurrentPreset.info.Tilt == homeInfo.Tilt && CurrentPreset.info.Zoom == homeInfo.Zoom;
                }
            }
            return equal;
        }

        //プリセット選択を切り替えたときに設定を表示。
        private void SetStatusByCurrentPresetInfo(bool isSetPresetName)
        {
            // With isSetPresetName false, names the user has typed are kept. Setting the text
            // boxes fires their TextChanged handlers, which write the names back into the working
            // copy.
            Control_CheckBox_UsesViewer.IsChecked = CurrentPreset.info.IsApply;

            if (isSetPresetName)
            {
                Control_CommonControl_PresetNameTextBox.Text = CurrentPreset.info.PresetName;
                Control_TextBox_PresetNameML.Text = CurrentPreset.info.PresetNameML;
            }
            // The home row disables the name, multilingual name and viewer controls.
            bool enabled = CurrentPreset.index < presetInfoList.Length;
            Control_StackPanel_PresetNameGroup.IsEnabled = enabled;
            Control_StackPanel_PresetNameMLGroup.IsEnabled = enabled;
            Control_CheckBox_UsesViewer.IsEnabled = enabled;

            SetPTZValue(CurrentPreset.info);
            SetWholeImagePreviewFramePosition(CurrentPreset.info);
        }

        /// <summary>
        /// Ｃｏｎｔｒｏｌから３職をもらうボタンを押下した
        /// </summary>
        private void Control_Button_GetCameraParameter_Click(object sender, RoutedEventArgs e)
        {
            // Copies the live camera position, clamped to the range, into the working copy without
            // changing names.
            SetCameraSettingToPreset();
            SetWholeImagePreviewFramePosition(CurrentPreset.info);
        }

        /// <summary>
        /// Ｒｅｇｉｓｔｅｒ（現在設定反映）ボタンを押下した
        /// </summary>
        private void Control_Button_Regist_Click(object sender, RoutedEventArgs e)
        {
            if (SavePresetSetting == null)
            {
                return;
            }
            // Only real preset rows get a default name and are marked applied; the home row skips
            // this.
            if (CurrentPreset.index >= 0 && CurrentPreset.index < presetInfoList.Length)
            {
                if (string.IsNullOrEmpty(Control_CommonControl_PresetNameTextBox.Text))
                {
                    // A default name starts at the row number and moves up while another preset
                    // already uses it. Setting i to -1 restarts the scan at 0 after the increment.
                    // Example: when editing row 2 (index 1) and preset 1 is named "2", num becomes
                    // "3" and the scan repeats. The scan stops at the first null entry.
                    string num = (CurrentPreset.index + 1).ToString();
                    for (int i = 0; i < presetInfoList.Length && presetInfoList[i] != null; i++)
                    {
                        if (i != CurrentPreset.index && num == presetInfoList[i].PresetName)
                        {
                            num = (int.Parse(num) + 1).ToString();
                            i = -1;
                        }
                    }

                    // Setting the text fires TextChanged, which stores the name in the working
                    // copy.
                    Control_CommonControl_PresetNameTextBox.Text = num;
                }
                CurrentPreset.info.IsApply = true;
            }
            SetCameraSettingToPreset();
            //上で設定した値をCurrentPresetにコピー
            SetPTZValue(CurrentPreset.info);

            string statusMessage = string.Empty;
            // On a duplicate name, switches to the settings tab, refreshes the buttons and shows
            // the collected message instead of saving.
            if (!IsCurrentSettingOK(true, out statusMessage))
            {
                SetSelectedSettingTab(true);
                SetSaveButtonAndPreviewButtonStatus();
                PresetFixMessageBox.ShowMessage((App.Current as App).MsgBoxEx, PresetFixMessageBox.MessageCode.Warning_InvalidPresetSettings, statusMessage);
                return;
            }
            //カレントセットだけ
            SavePresetSetting(true);
        }
        /// <summary>
        /// 現在の設定内容が保存可能な内容かどうかチェック
        /// </summary>
        private bool IsCurrentSettingOK(bool isSaveCheck, out string statusMessage)
        {
            // With isSaveCheck true, it collects duplicate-name messages and passes only if there
            // are none. With false, it checks that the shown labels lie in range and rewrites them
            // in the standard format.
            statusMessage = string.Empty;
            try
            {
                if (Control_ComboBox_Preset.SelectedIndex >= 0)
                {
                    if (isSaveCheck)
                    {
                        for (int i = 0; i < presetInfoList.Length; i++)
                        {
                            // Empty names never count as duplicates, and the current row is
                            // excluded. The message gives the other preset's number, one-based.
                            if (i != CurrentPreset.index && presetInfoList[i].PresetName == Control_CommonControl_PresetNameTextBox.Text && !string.IsNullOrEmpty(presetInfoList[i].PresetName))
                            {
                                statusMessage += string.Format((string)Application.Current.FindResource("Other_PresetNameRepetitionErrorStatusMessage"), (string)Application.Current.FindResource("Other_PresetName"), i + 1);
                            }
                        }
                        for (int i = 0; i < presetInfoList.Length; i++)
                        {
                            if (i != CurrentPreset.index && presetInfoList[i].PresetNameML == Control_TextBox_PresetNameML.Text && !string.IsNullOrEmpty(presetInfoList[i].PresetNameML))
                            {
                                if (statusMessage.Length != 0)
                                {
                                    statusMessage += "\n";
                                }
                                statusMessage += string.Format((string)Application.Current.FindResource("Other_PresetNameRepetitionErrorStatusMessage"), (string)Application.Current.FindResource("Other_PresetNameML"), i + 1);
                            }
                        }
                    }
                }
                // The labels hold display units, so they are parsed back and checked directly
                // against the range without dividing by 100.
                if (!isSaveCheck && IsCameraSettingCompleted)
                {
                    double nowPan = DoubleForVBAdminTools.Parse((string)Control_Label_PanValue.Content);
                    double nowTilt = DoubleForVBAdminTools.Parse((string)Control_Label_TiltValue.Content);
                    double nowZoom = DoubleForVBAdminTools.Parse((string)Control_Label_ZoomValue.Content);
                    if (movableAreaInfo.IsRangeInside(nowPan, PresetFixCommon.MovableAreaInfo.Mode.PAN)
                        && movableAreaInfo.IsRangeInside(nowTilt, PresetFixCommon.MovableAreaInfo.Mode.TILT)
                        && movableAreaInfo.IsRangeInside(nowZoom, PresetFixCommon.MovableAreaInfo.Mode.ZOOM))
                    {
                        Control_Label_PanValue.Content = DoubleForVBAdminTools.ConvertString(nowPan, true);
                        Control_Label_TiltValue.Content = DoubleForVBAdminTools.ConvertString(nowTilt, true);
                        Control_Label_ZoomValue.Content = DoubleForVBAdminTools.ConvertString(nowZoom, true);
                    }
                    else
                    {
                        return false;
                    }
                }
                return string.IsNullOrEmpty(statusMessage);
            }
            catch
            {
            }
            // Any exception, for example a label that will not parse, makes the setting count as
            // not OK.
            return false;
        }
        /// <summary>
        /// 保存用に現在のプリセット設定を返す。編集中でない場合や設定内容が不正な場合はnull。
        /// </summary>
        public PresetFixCommon.PTZCropInfo GetCurrentPresetInfoForSave()
        {
            // Returns null when the tab callback is missing or nothing was edited, so the host
            // skips this preset.
            if (SetSelectedSettingTab == null || !IsEditingPreset)
            {
                return null;
            }
            string statusMessage = string.Empty;
            if (!IsCurrentSettingOK(true, out statusMessage))
            {
                SetSelectedSettingTab(true);
                SetSaveButtonAndPreviewButtonStatus();
                PresetFixMessageBox.ShowMessage((App.Current as App).MsgBoxEx, PresetFixMessageBox.MessageCode.Warning_InvalidPresetSettings, statusMessage);
                return null;
            }
            // Returns the working object itself rather than a copy, so later edits in this control
            // change what the host holds.
            return CurrentPreset.info;
        }

        /// <summary>
        /// ３職リストボックスに値を表示
        /// </summary>
        public void SetPTZValue(PresetFixCommon.PTZCropInfo info)
        {
            // int.MinValue marks an unset axis. Right after TabChanged, the label update is
            // skipped once and the flag is cleared below.
            if (info != null && !isTabChanged)
            {
                // Example: Pan 4500 is shown as 45.
                Control_Label_PanValue.Content = info.Pan != int.MinValue ? DoubleForVBAdminTools.ConvertString((double)info.Pan / 100, true) : string.Empty;
                Control_Label_TiltValue.Content = info.Tilt != int.MinValue ? DoubleForVBAdminTools.ConvertString((double)info.Tilt / 100, true) : string.Empty;
                Control_Label_ZoomValue.Content = info.Zoom != int.MinValue ? DoubleForVBAdminTools.ConvertString((double)info.Zoom / 100, true) : string.Empty;
                if (lastPreviewFramePosition == null)
                {
                    lastPreviewFramePosition = new PresetFixCommon.PTZCropInfo();
                }
                // Remembers these values so that TabChanged can redraw the frame.
                lastPreviewFramePosition.Copy(info);
                CurrentPreset.info.Pan = info.Pan;
                CurrentPreset.info.Tilt = info.Tilt;
                CurrentPreset.info.Zoom = info.Zoom;
            }
            isTabChanged = false;
            SetSaveButtonAndPreviewButtonStatus();
        }
        /// <summary>
        /// The last pan, tilt and zoom shown, used as the fallback frame in TabChanged.
        /// </summary>
        private PresetFixCommon.PTZCropInfo lastPreviewFramePosition;
        /// <summary>
        /// Set by TabChanged and consumed by the next SetPTZValue call.
        /// </summary>
        private bool isTabChanged;
        public PresetFixMasterControl.SetSelectedSettingTabDelegate SetSelectedSettingTab;
        public PresetFixMasterControl.SetWholeImagePreviewFramePosition SetWholeImagePreviewFramePosition;
        public PresetFixMasterControl.PreviewCameraDelegate DoPreview;
        /// <summary>
        /// プレビュー枠でContol制御のタブに切り替わったときに、Control制御タブで表示した範囲を枠に反映させる
        /// </summary>
        public void TabChanged()
        {
            // Draws the frame from the working copy when the shown values are in range; otherwise
            // it reuses the last remembered position.
            if (lastPreviewFramePosition == null || SetWholeImagePreviewFramePosition == null)
            {
                return;
            }
            // Set before the check, so the next SetPTZValue call leaves the labels unchanged.
            isTabChanged = true;
            string statusMessage = string.Empty;
            if (IsCurrentSettingOK(false, out statusMessage))
            {
                lastPreviewFramePosition.Copy(CurrentPreset.info);
            }
            SetWholeImagePreviewFramePosition(lastPreviewFramePosition);
        }

        /// <summary>
        /// パン、チルト、ズーム値をＣａｍｅｒａ側視野範囲に合わせる
        /// </summary>
        private void SetCameraSettingToPreset()
        {
            // Clamps the live value into the range converted back to hundredths. Example: with
            // PanMin -170 and PanMax 170, a live 18000 becomes 17000.
            CurrentPreset.info.Pan = Math.Min(Math.Max(nowPresetInfo.Pan, (int)(movableAreaInfo.PanMin * 100)), (int)(movableAreaInfo.PanMax * 100));
            CurrentPreset.info.Tilt = Math.Min(Math.Max(nowPresetInfo.Tilt, (int)(movableAreaInfo.TiltMin*100)), (int)(movableAreaInfo.TiltMax * 100));
            CurrentPreset.info.Zoom = Math.Min(Math.Max(nowPresetInfo.Zoom, (int)(movableAreaInfo.ZoomMin * 100)), (int)(movableAreaInfo.ZoomMax * 100));
            SetStatusByCurrentPresetInfo(false);
        }

        /// <summary>
        /// Ｐｒｅｖｉｅｗボタンを押下した
        /// </summary>
        private void Control_Button_Preview_Click(object sender, RoutedEventArgs e)
        {
            if (DoPreview != null)
            {
                DoPreview();
            }
        }

        /// <summary>
        /// 現在プリセットの設定を削除ボタンを押下した
        /// </summary>
        private void Control_Button_DeletePresetSetting_Click(object sender, RoutedEventArgs e)
        {
            // Replaces the working copy with a fresh object. The stored list is unchanged until
            // the host saves, so this counts as an edit.
            CurrentPreset.info = new PresetFixCommon.PTZCropInfo();
            SetStatusByCurrentPresetInfo(true);
            SetSaveButtonAndPreviewButtonStatus();
        }

        private void Control_CommonControl_PresetNameTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Every keystroke updates the working copy and the save state.
            CurrentPreset.info.PresetName = Control_CommonControl_PresetNameTextBox.Text;
            SetSaveButtonAndPreviewButtonStatus();
        }

        private void Control_TextBox_PresetNameML_TextChanged(object sender, TextChangedEventArgs e)
        {
            CurrentPreset.info.PresetNameML = Control_TextBox_PresetNameML.Text;
            SetSaveButtonAndPreviewButtonStatus();
        }

        private void Control_CheckBox_UsesViewer_Checked(object sender, RoutedEventArgs e)
        {
            // The checkbox maps directly to IsApply. The Unchecked handler below clears it.
            CurrentPreset.info.IsApply = true;
            SetSaveButtonAndPreviewButtonStatus();
        }

        private void Control_CheckBox_UsesViewer_Unchecked(object sender, RoutedEventArgs e)
        {
            CurrentPreset.info.IsApply = false;
            SetSaveButtonAndPreviewButtonStatus();
        }
    }
}
