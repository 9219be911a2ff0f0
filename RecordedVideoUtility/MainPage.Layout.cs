/*
 * Builds the MainPage control tree in code, with no markup: a scrollable page holding the
 * recording list, a collapsible filter panel and a playback area, with login, progress and SD card
 * status overlays above it. InitializeComponent creates each control, stores it in its field, sets
 * fixed text and initial states, and attaches event handlers. Once every child exists, it calls
 * the placement helpers. These put grid children into auto-sized columns or rows, and stack canvas
 * children at 24-unit steps. The helpers must run last because they place only the children
 * present when they are called.
 */
using System;
using Selnevel.Common.Control;
using Selnevel.Common.NetWork;
using Selnevel.RecordedVideoUtility.Data;
using Selnevel.RecordedVideoUtility.Logic.Mov;
using Selnevel.RecordedVideoUtility.Logic.Network;
using Selnevel.RecordedVideoUtility.Logic.Util;
using Selnevel.RecordedVideoUtility.UI;
using System.Windows.Controls;

namespace Selnevel.RecordedVideoUtility
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Data;
    using System.Windows.Input;
    using System.Windows.Media.Animation;

    public partial class MainPage : Page
    {
        /// <summary>
        /// Success is fixed at 0; Cancel and Error follow as 1 and 2 through the language's
        /// implicit numbering.
        /// </summary>
        public enum EulaConfResult
        {
            Success = 0,
            Cancel,
            Error
        }

        /// <summary>
        /// Callback shape that takes a window handle and a 32-bit parameter and returns a 32-bit
        /// result.
        /// </summary>
        delegate Int32 EnumerateWindowsCallback(IntPtr hWnd, Int32 lParam);

        /// <summary>
        /// Static, so one value is shared by every MainPage instance; it starts at zero.
        /// </summary>
        private static Int64 basetick = 0;

        /// <summary>
        /// Static and shared across instances like basetick; it starts at 1.
        /// </summary>
        private static Int32 frameStep = 1;

        /// <summary>
        /// Set to this in InitializeComponent, so handlers attached through it subscribe to the
        /// page's own Loaded, Unloaded, SizeChanged and Initialized events.
        /// </summary>
        internal MainPage Control_UserControl_Main;
        internal ScrollViewer Control_ScrollViewer_PageScrollBar;
        internal Grid Control_Grid_Main;
        internal StackPanel Control_Grid_Page;
        internal StackPanel Control_StackPanel_OperButtons;
        internal Button Control_Button_Reload;
        internal Button Control_Button_UpdateDownloadState;
        internal Button Control_Button_ShowSdStatus;
        internal StackPanel Control_Panel;
        internal StackPanel Control_Panel_Movie;
        internal Grid Control_Grid_Movie;
        internal Border Control_Border_Title;
        internal TextBlock Control_TextBlock_ListTitle;
        internal Label Control_Label_MovieList;
        internal Label Control_Label_MovieCount;
        internal Border Control_Border_List;
        internal StackPanel Control_StackPanel_Movie;
        internal Grid Control_Grid_ListOpers;
        internal Button Control_Button_SelectAll;
        internal Button Control_Button_ConvertMov;
        internal CheckBox Control_CheckBox_PlayH264;
        /// <summary>
        /// Uses extended selection. The same handler receives both mouse-down and mouse-up
        /// previews, and another single handler receives both key-down and key-up previews.
        /// </summary>
        internal ListView Control_ListView_MovieList;
        internal MovieListViewColumn Control_GridViewColumn_RecDate;
        internal GridViewColumnHeader Control_GridViewColumnHeader_RecDate;
        internal TextBlock Control_TextBlock_RecordTime;
        internal MovieListViewColumn Control_GridViewColumn_RecFormat;
        internal GridViewColumnHeader Control_GridViewColumnHeader_RecFormat;
        internal TextBlock Control_TextBlock_RecFormat;
        internal MovieListViewColumn Control_GridViewColumn_RecType;
        internal GridViewColumnHeader Control_GridViewColumnHeader_RecType;
        internal TextBlock Control_TextBlock_RecType;
        internal MovieListViewColumn Control_GridViewColumn_SdState;
        internal GridViewColumnHeader Control_GridViewColumnHeader_SdState;
        internal TextBlock Control_TextBlock_SdState;
        internal MovieListViewColumn Control_GridViewColumn_DownloadState;
        internal GridViewColumnHeader Control_GridViewColumnHeader_DownloadState;
        internal TextBlock Control_TextBlock_DownloadState;
        internal Grid Control_Grid_CamOpers;
        internal Button Control_Button_Donwload;
        internal Button Control_Button_Delete;
        internal Grid Control_Grid_Download;
        internal Label Control_Label_DownloadFolderTitle;
        /// <summary>
        /// Read-only, so the folder text can only be set from code, such as after the Browse button
        /// is used.
        /// </summary>
        internal TextBox Control_TextBox_DownloadFolder;
        internal Button Control_Button_SelectFolder;
        internal ToggleButton Control_ToggleButton_Filter;
        internal Grid Control_Grid_Filter;
        internal Border Control_Border_Filter;
        internal StackPanel Control_Panel_Filter;
        internal DockPanel Control_DockPanel_TypeAndTime;
        internal Canvas Control_Canvas_Filter;
        internal Label Control_Label_FilterRecTime;
        internal CheckBox Control_CheckBox_StartDate;
        /// <summary>
        /// Both date spin controls start disabled. The From and To check boxes have their own click
        /// handlers.
        /// </summary>
        internal YearsDateTimeEditSpinControl Control_YearDateTimeEditSpinControl_StartDate;
        internal CheckBox Control_CheckBox_EndDate;
        internal YearsDateTimeEditSpinControl Control_YearDateTimeEditSpinControl_EndDate;
        internal Canvas Control_Canvas_Format;
        internal Label Control_Label_RecFormat;
        /// <summary>
        /// Starts checked. Its Checked handler is attached before IsChecked is set, so that handler
        /// also runs once during construction.
        /// </summary>
        internal RadioButton Control_RadioButton_NoFormat;
        internal RadioButton Control_RadioButton_RecFormat;
        internal Grid Control_Grid_Format;
        internal CheckBox Control_CheckBox_Jpeg;
        internal CheckBox Control_CheckBox_H264;
        internal Canvas Control_Canvas_RecType;
        internal Label Control_Label_RecType;
        internal RadioButton Control_RadioButton_NoType;
        internal RadioButton Control_RadioButton_RecType;
        /// <summary>
        /// Starts disabled along with its five type check boxes. The format and download-state
        /// grids start the same way.
        /// </summary>
        internal Grid Control_Grid_Type;
        internal CheckBox Control_CheckBox_Upload;
        internal CheckBox Control_CheckBox_Stream;
        internal CheckBox Control_CheckBox_Manual;
        internal CheckBox Control_CheckBox_Timer;
        internal CheckBox Control_CheckBox_Event;
        internal Canvas Control_Canvas_SdState;
        internal Label Control_Label_SdState;
        internal Grid Control_Grid_SdState;
        internal RadioButton Control_RadioButton_NoSdState;
        internal RadioButton Control_RadioButton_Exist;
        internal RadioButton Control_RadioButton_NotExist;
        internal Canvas Control_Canvas_DownloadState;
        internal Label Control_Label_DownloadState;
        internal RadioButton Control_RadioButton_NoState;
        internal RadioButton Control_RadioButton_State;
        internal Grid Control_Grid_State;
        internal CheckBox Control_CheckBox_DownloadComplete;
        internal CheckBox Control_CheckBox_NonDownload;
        internal CheckBox Control_CheckBox_PartlyDownloadPartly;
        internal Separator Control_Separator;
        internal Button Control_Button_Apply;
        internal StackPanel Control_Panel_PlayMovie;
        internal Grid Control_Grid_PlayMovie;
        internal Border Control_Border_PlayMovieTitle;
        internal Label Control_Label_Play;
        internal Border Control_Border_PlayMovie;
        internal StackPanel Control_StackPanel_PlayMovie;
        internal Grid Control_Grid_PlayJpeg;
        internal Grid Control_Grid_Image;
        internal Image Control_Image_Jpeg;
        internal Grid Control_Grid_MovieControl;
        internal Label Control_Label_RecTimeTitle;
        internal Label Control_Label_RecTime;
        internal Label Control_Label_FrameNumber;
        internal Label Control_Label_PlayType;
        internal RadioButton Control_RadioButton_RealTime;
        internal RadioButton Control_RadioButton_Frame;
        internal Grid Control_Grid_MovieOpers;
        /// <summary>
        /// Fixed at 200 wide. It listens for thumb drag start as a routed event and for the
        /// mouse-up preview, so both ends of a drag reach the page.
        /// </summary>
        internal MovieTimelineControl Control_Slider_Timeline;
        internal Button Control_Button_ToTop;
        internal Button Control_Button_FrameReverse;
        internal Button Control_Button_QuickReverse;
        internal Button Control_Button_PlayAndStop;
        internal Button Control_Button_QuickForward;
        internal Button Control_Button_FrameForword;
        internal Button Control_Button_ToEnd;
        internal Button Control_Button_Snapshot;
        internal Grid Control_Grid_PlayH264;
        internal TextBlock Control_TextBlock_h264Count;
        internal Button Control_Button_ExecPlayer;
        internal Button Control_Button_OpenH264Folder;
        /// <summary>
        /// Added to the root grid after the scroll viewer. In a WPF Grid, later children in the
        /// same cell draw on top, so the login panel covers the page.
        /// </summary>
        internal LoginControl Control_UserControl_LoginControl;
        /// <summary>
        /// Starts hidden and is the parent of the progress control, so showing it shows that
        /// control over the page. The status control sits beside it in the root grid, not inside
        /// it.
        /// </summary>
        internal Grid Control_Grid_PageDisable;
        internal ProgressControl Control_ProgressControl_Progress;
        internal SdCardStatusCtrl Control_SdCardStatus;

        /// <summary>
        /// Builds the page layout and wires the control events.
        /// </summary>
        private void InitializeComponent()
        {
            BeginInit();

            // Page
            Control_UserControl_Main = this;
            Control_UserControl_Main.Loaded += new RoutedEventHandler(Page_Loaded);
            Control_UserControl_Main.SizeChanged += new SizeChangedEventHandler(Page_Main_SizeChanged);
            Control_UserControl_Main.Unloaded += new RoutedEventHandler(Page_Unloaded);
            Control_UserControl_Main.Initialized += new EventHandler(Page_Title_Main_Initialized);

            Grid rootGrid = new Grid();
            Content = rootGrid;

            Control_ScrollViewer_PageScrollBar = new ScrollViewer();
            Control_ScrollViewer_PageScrollBar.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
            rootGrid.Children.Add(Control_ScrollViewer_PageScrollBar);

            Control_Grid_Main = new Grid();
            Control_ScrollViewer_PageScrollBar.Content = Control_Grid_Main;

            Control_Grid_Page = new StackPanel();
            Control_Grid_Main.Children.Add(Control_Grid_Page);

            // Operation buttons
            Control_StackPanel_OperButtons = new StackPanel();
            Control_StackPanel_OperButtons.Orientation = Orientation.Horizontal;
            Control_Grid_Page.Children.Add(Control_StackPanel_OperButtons);

            Control_Button_Reload = new Button();
            Control_Button_Reload.Content = "Update list";
            Control_Button_Reload.Click += new RoutedEventHandler(Control_Button_Reload_Click);
            Control_StackPanel_OperButtons.Children.Add(Control_Button_Reload);

            Control_Button_UpdateDownloadState = new Button();
            Control_Button_UpdateDownloadState.Content = "Update download state";
            Control_Button_UpdateDownloadState.Click += new RoutedEventHandler(Control_Button_UpdateDownloadState_Click);
            Control_StackPanel_OperButtons.Children.Add(Control_Button_UpdateDownloadState);

            Control_Button_ShowSdStatus = new Button();
            Control_Button_ShowSdStatus.Content = "SD card status";
            Control_Button_ShowSdStatus.Click += new RoutedEventHandler(Control_Button_ShowSdStatus_Click);
            Control_StackPanel_OperButtons.Children.Add(Control_Button_ShowSdStatus);

            Control_Panel = new StackPanel();
            Control_Panel.Orientation = Orientation.Horizontal;
            Control_Grid_Page.Children.Add(Control_Panel);

            // Movie list
            Control_Panel_Movie = new StackPanel();
            Control_Panel.Children.Add(Control_Panel_Movie);

            Control_Grid_Movie = new Grid();
            Control_Grid_Movie.RowDefinitions.Add(new RowDefinition { Height = new GridLength(26) });
            Control_Grid_Movie.RowDefinitions.Add(new RowDefinition());
            Control_Panel_Movie.Children.Add(Control_Grid_Movie);

            Control_Border_Title = new Border();
            Control_Grid_Movie.Children.Add(Control_Border_Title);

            Control_TextBlock_ListTitle = new TextBlock();
            Control_TextBlock_ListTitle.Text = "Recordings";
            Control_Border_Title.Child = Control_TextBlock_ListTitle;

            Control_Label_MovieList = new Label();
            Control_Grid_Movie.Children.Add(Control_Label_MovieList);

            Control_Label_MovieCount = new Label();
            Control_Label_MovieCount.HorizontalAlignment = HorizontalAlignment.Right;
            Control_Grid_Movie.Children.Add(Control_Label_MovieCount);

            Control_Border_List = new Border();
            Grid.SetRow(Control_Border_List, 1);
            Control_Grid_Movie.Children.Add(Control_Border_List);

            Control_StackPanel_Movie = new StackPanel();
            Control_Border_List.Child = Control_StackPanel_Movie;

            Control_Grid_ListOpers = new Grid();
            Control_StackPanel_Movie.Children.Add(Control_Grid_ListOpers);

            Control_Button_SelectAll = new Button();
            Control_Button_SelectAll.Content = "Select all";
            Control_Button_SelectAll.Click += new RoutedEventHandler(Control_Button_SelectAll_Click);
            Control_Grid_ListOpers.Children.Add(Control_Button_SelectAll);

            Control_Button_ConvertMov = new Button();
            Control_Button_ConvertMov.Content = "Save as .mov";
            Control_Button_ConvertMov.Click += new RoutedEventHandler(Control_Button_ConvertMov_Click);
            Control_Grid_ListOpers.Children.Add(Control_Button_ConvertMov);

            Control_CheckBox_PlayH264 = new CheckBox();
            Control_CheckBox_PlayH264.Click += new RoutedEventHandler(Control_CheckBox_PlayH264_Click);
            Control_CheckBox_PlayH264.Content = "Play H.264 here";
            Control_Grid_ListOpers.Children.Add(Control_CheckBox_PlayH264);

            Control_ListView_MovieList = new ListView();
            Control_ListView_MovieList.SelectionMode = SelectionMode.Extended;
            Control_ListView_MovieList.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(Control_ListView_MovieList_MouseButtonClick);
            Control_ListView_MovieList.PreviewMouseLeftButtonUp += new MouseButtonEventHandler(Control_ListView_MovieList_MouseButtonClick);
            Control_ListView_MovieList.PreviewKeyDown += new KeyEventHandler(Control_ListView_MovieList_PreviewKeyClick);
            Control_ListView_MovieList.PreviewKeyUp += new KeyEventHandler(Control_ListView_MovieList_PreviewKeyClick);
            Control_ListView_MovieList.IsKeyboardFocusWithinChanged += new DependencyPropertyChangedEventHandler(Control_ListView_MovieList_FocusChanged);
            Control_ListView_MovieList.SelectionChanged += new SelectionChangedEventHandler(Control_ListView_MovieList_SelectionChanged);
            Control_ListView_MovieList.IsEnabledChanged += new DependencyPropertyChangedEventHandler(Control_ListView_MovieList_IsEnabledChanged);
            Control_StackPanel_Movie.Children.Add(Control_ListView_MovieList);

            GridView movieGridView = new GridView();
            Control_ListView_MovieList.View = movieGridView;

            Control_GridViewColumn_RecDate = new MovieListViewColumn();
            Control_GridViewColumn_RecDate.DataType = MovieListViewColumn.ColumnDataType.RecDate;
            Control_GridViewColumn_RecDate.DisplayMemberBinding = new Binding("RecDateString");
            Control_GridViewColumnHeader_RecDate = new GridViewColumnHeader();
            Control_GridViewColumnHeader_RecDate.Click += new RoutedEventHandler(MovieListViewColumnHeader_Click);
            Control_TextBlock_RecordTime = new TextBlock();
            Control_TextBlock_RecordTime.Text = "Recording time";
            Control_GridViewColumnHeader_RecDate.Content = Control_TextBlock_RecordTime;
            Control_GridViewColumn_RecDate.Header = Control_GridViewColumnHeader_RecDate;
            movieGridView.Columns.Add(Control_GridViewColumn_RecDate);

            Control_GridViewColumn_RecFormat = new MovieListViewColumn();
            Control_GridViewColumn_RecFormat.DataType = MovieListViewColumn.ColumnDataType.Codec;
            Control_GridViewColumn_RecFormat.DisplayMemberBinding = new Binding("CodecString");
            Control_GridViewColumnHeader_RecFormat = new GridViewColumnHeader();
            Control_GridViewColumnHeader_RecFormat.Click += new RoutedEventHandler(MovieListViewColumnHeader_Click);
            Control_TextBlock_RecFormat = new TextBlock();
            Control_TextBlock_RecFormat.Text = "Format";
            Control_GridViewColumnHeader_RecFormat.Content = Control_TextBlock_RecFormat;
            Control_GridViewColumn_RecFormat.Header = Control_GridViewColumnHeader_RecFormat;
            movieGridView.Columns.Add(Control_GridViewColumn_RecFormat);

            Control_GridViewColumn_RecType = new MovieListViewColumn();
            Control_GridViewColumn_RecType.DataType = MovieListViewColumn.ColumnDataType.Type;
            Control_GridViewColumn_RecType.DisplayMemberBinding = new Binding("RecordTypeString");
            Control_GridViewColumnHeader_RecType = new GridViewColumnHeader();
            Control_GridViewColumnHeader_RecType.Click += new RoutedEventHandler(MovieListViewColumnHeader_Click);
            Control_TextBlock_RecType = new TextBlock();
            Control_TextBlock_RecType.Text = "Type";
            Control_GridViewColumnHeader_RecType.Content = Control_TextBlock_RecType;
            Control_GridViewColumn_RecType.Header = Control_GridViewColumnHeader_RecType;
            movieGridView.Columns.Add(Control_GridViewColumn_RecType);

            Control_GridViewColumn_SdState = new MovieListViewColumn();
            Control_GridViewColumn_SdState.DataType = MovieListViewColumn.ColumnDataType.SdCard;
            Control_GridViewColumn_SdState.DisplayMemberBinding = new Binding("SdExistString");
            Control_GridViewColumnHeader_SdState = new GridViewColumnHeader();
            Control_GridViewColumnHeader_SdState.Click += new RoutedEventHandler(MovieListViewColumnHeader_Click);
            Control_TextBlock_SdState = new TextBlock();
            Control_TextBlock_SdState.Text = "On SD card";
            Control_GridViewColumnHeader_SdState.Content = Control_TextBlock_SdState;
            Control_GridViewColumn_SdState.Header = Control_GridViewColumnHeader_SdState;
            movieGridView.Columns.Add(Control_GridViewColumn_SdState);

            Control_GridViewColumn_DownloadState = new MovieListViewColumn();
            Control_GridViewColumn_DownloadState.DataType = MovieListViewColumn.ColumnDataType.Pc;
            Control_GridViewColumn_DownloadState.DisplayMemberBinding = new Binding("PcExistString");
            Control_GridViewColumnHeader_DownloadState = new GridViewColumnHeader();
            Control_GridViewColumnHeader_DownloadState.Click += new RoutedEventHandler(MovieListViewColumnHeader_Click);
            Control_TextBlock_DownloadState = new TextBlock();
            Control_TextBlock_DownloadState.Text = "Download state";
            Control_GridViewColumnHeader_DownloadState.Content = Control_TextBlock_DownloadState;
            Control_GridViewColumn_DownloadState.Header = Control_GridViewColumnHeader_DownloadState;
            movieGridView.Columns.Add(Control_GridViewColumn_DownloadState);

            // Camera operations
            Control_Grid_CamOpers = new Grid();
            Control_StackPanel_Movie.Children.Add(Control_Grid_CamOpers);

            Control_Button_Donwload = new Button();
            Control_Button_Donwload.Content = "Download";
            Control_Button_Donwload.Click += new RoutedEventHandler(Control_Button_Donwload_Click);
            Control_Grid_CamOpers.Children.Add(Control_Button_Donwload);

            Control_Button_Delete = new Button();
            Control_Button_Delete.Content = "Delete from SD card";
            Control_Button_Delete.Click += new RoutedEventHandler(Control_Button_Delete_Click);
            Control_Grid_CamOpers.Children.Add(Control_Button_Delete);

            Control_Grid_Download = new Grid();
            Control_StackPanel_Movie.Children.Add(Control_Grid_Download);

            Control_Label_DownloadFolderTitle = new Label();
            Control_Label_DownloadFolderTitle.Content = "Download folder";
            Control_Grid_Download.Children.Add(Control_Label_DownloadFolderTitle);

            Control_TextBox_DownloadFolder = new TextBox();
            Control_TextBox_DownloadFolder.Width = 300;
            Control_TextBox_DownloadFolder.IsReadOnly = true;
            Control_Grid_Download.Children.Add(Control_TextBox_DownloadFolder);

            Control_Button_SelectFolder = new Button();
            Control_Button_SelectFolder.Content = "Browse...";
            Control_Button_SelectFolder.Click += new RoutedEventHandler(Control_Button_SelectFolder_Click);
            Control_Grid_Download.Children.Add(Control_Button_SelectFolder);

            // Filter
            Control_ToggleButton_Filter = new ToggleButton();
            Control_ToggleButton_Filter.Content = "Filter";
            Control_ToggleButton_Filter.Click += new RoutedEventHandler(Control_ToggleButton_Filter_Click);
            Control_StackPanel_Movie.Children.Add(Control_ToggleButton_Filter);

            Control_Grid_Filter = new Grid();
            Control_Panel_Movie.Children.Add(Control_Grid_Filter);

            Control_Border_Filter = new Border();
            Control_Border_Filter.Visibility = Visibility.Collapsed;
            Control_Grid_Filter.Children.Add(Control_Border_Filter);

            Control_Panel_Filter = new StackPanel();
            Control_Border_Filter.Child = Control_Panel_Filter;

            Control_DockPanel_TypeAndTime = new DockPanel();
            // Room for the tallest column of the canvases: a title, two choices and five check boxes.
            Control_DockPanel_TypeAndTime.Height = 152;
            Control_Panel_Filter.Children.Add(Control_DockPanel_TypeAndTime);

            Control_Canvas_Filter = new Canvas();
            Control_DockPanel_TypeAndTime.Children.Add(Control_Canvas_Filter);

            Control_Label_FilterRecTime = new Label();
            Control_Label_FilterRecTime.Content = "Recording time";
            Control_Canvas_Filter.Children.Add(Control_Label_FilterRecTime);

            Control_CheckBox_StartDate = new CheckBox();
            Control_CheckBox_StartDate.Content = "From";
            Control_CheckBox_StartDate.Click += new RoutedEventHandler(Control_CheckBox_StartDate_Click);
            Control_Canvas_Filter.Children.Add(Control_CheckBox_StartDate);

            Control_YearDateTimeEditSpinControl_StartDate = new YearsDateTimeEditSpinControl();
            Control_YearDateTimeEditSpinControl_StartDate.IsEnabled = false;
            Control_Canvas_Filter.Children.Add(Control_YearDateTimeEditSpinControl_StartDate);

            Control_CheckBox_EndDate = new CheckBox();
            Control_CheckBox_EndDate.Content = "To";
            Control_CheckBox_EndDate.Click += new RoutedEventHandler(Control_CheckBox_EndDate_Click);
            Control_Canvas_Filter.Children.Add(Control_CheckBox_EndDate);

            Control_YearDateTimeEditSpinControl_EndDate = new YearsDateTimeEditSpinControl();
            Control_YearDateTimeEditSpinControl_EndDate.IsEnabled = false;
            Control_Canvas_Filter.Children.Add(Control_YearDateTimeEditSpinControl_EndDate);

            Control_Canvas_Format = new Canvas();
            Control_DockPanel_TypeAndTime.Children.Add(Control_Canvas_Format);

            Control_Label_RecFormat = new Label();
            Control_Label_RecFormat.Content = "Format";
            Control_Canvas_Format.Children.Add(Control_Label_RecFormat);

            Control_RadioButton_NoFormat = new RadioButton();
            Control_RadioButton_NoFormat.Content = "All";
            Control_RadioButton_NoFormat.Checked += new RoutedEventHandler(Control_RadioButton_Format_Checked);
            Control_Canvas_Format.Children.Add(Control_RadioButton_NoFormat);
            Control_RadioButton_NoFormat.IsChecked = true;

            Control_RadioButton_RecFormat = new RadioButton();
            Control_RadioButton_RecFormat.Content = "Only";
            Control_RadioButton_RecFormat.Checked += new RoutedEventHandler(Control_RadioButton_Format_Checked);
            Control_Canvas_Format.Children.Add(Control_RadioButton_RecFormat);

            Control_Grid_Format = new Grid();
            Control_Grid_Format.IsEnabled = false;
            Control_Canvas_Format.Children.Add(Control_Grid_Format);

            Control_CheckBox_Jpeg = new CheckBox();
            Control_CheckBox_Jpeg.Content = "JPEG";
            Control_CheckBox_Jpeg.Click += new RoutedEventHandler(Control_FilterCheckBox_Click);
            Control_Grid_Format.Children.Add(Control_CheckBox_Jpeg);

            Control_CheckBox_H264 = new CheckBox();
            Control_CheckBox_H264.Content = "H.264";
            Control_CheckBox_H264.Click += new RoutedEventHandler(Control_FilterCheckBox_Click);
            Control_Grid_Format.Children.Add(Control_CheckBox_H264);

            Control_Canvas_RecType = new Canvas();
            Control_DockPanel_TypeAndTime.Children.Add(Control_Canvas_RecType);

            Control_Label_RecType = new Label();
            Control_Label_RecType.Content = "Type";
            Control_Canvas_RecType.Children.Add(Control_Label_RecType);

            Control_RadioButton_NoType = new RadioButton();
            Control_RadioButton_NoType.Content = "All";
            Control_RadioButton_NoType.Checked += new RoutedEventHandler(Control_RadioButton_Type_Checked);
            Control_Canvas_RecType.Children.Add(Control_RadioButton_NoType);
            Control_RadioButton_NoType.IsChecked = true;

            Control_RadioButton_RecType = new RadioButton();
            Control_RadioButton_RecType.Content = "Only";
            Control_RadioButton_RecType.Checked += new RoutedEventHandler(Control_RadioButton_Type_Checked);
            Control_Canvas_RecType.Children.Add(Control_RadioButton_RecType);

            Control_Grid_Type = new Grid();
            Control_Grid_Type.IsEnabled = false;
            Control_Canvas_RecType.Children.Add(Control_Grid_Type);

            Control_CheckBox_Upload = new CheckBox();
            Control_CheckBox_Upload.Content = "Upload";
            Control_CheckBox_Upload.Click += new RoutedEventHandler(Control_FilterCheckBox_Click);
            Control_Grid_Type.Children.Add(Control_CheckBox_Upload);

            Control_CheckBox_Stream = new CheckBox();
            Control_CheckBox_Stream.Content = "Stream";
            Control_CheckBox_Stream.Click += new RoutedEventHandler(Control_FilterCheckBox_Click);
            Control_Grid_Type.Children.Add(Control_CheckBox_Stream);

            Control_CheckBox_Manual = new CheckBox();
            Control_CheckBox_Manual.Content = "Manual";
            Control_CheckBox_Manual.Click += new RoutedEventHandler(Control_FilterCheckBox_Click);
            Control_Grid_Type.Children.Add(Control_CheckBox_Manual);

            Control_CheckBox_Timer = new CheckBox();
            Control_CheckBox_Timer.Content = "Timer";
            Control_CheckBox_Timer.Click += new RoutedEventHandler(Control_FilterCheckBox_Click);
            Control_Grid_Type.Children.Add(Control_CheckBox_Timer);

            Control_CheckBox_Event = new CheckBox();
            Control_CheckBox_Event.Content = "Event";
            Control_CheckBox_Event.Click += new RoutedEventHandler(Control_FilterCheckBox_Click);
            Control_Grid_Type.Children.Add(Control_CheckBox_Event);

            Control_Canvas_SdState = new Canvas();
            Control_DockPanel_TypeAndTime.Children.Add(Control_Canvas_SdState);

            Control_Label_SdState = new Label();
            Control_Label_SdState.Content = "On SD card";
            Control_Canvas_SdState.Children.Add(Control_Label_SdState);

            Control_Grid_SdState = new Grid();
            Control_Canvas_SdState.Children.Add(Control_Grid_SdState);

            Control_RadioButton_NoSdState = new RadioButton();
            Control_RadioButton_NoSdState.Content = "All";
            Control_Grid_SdState.Children.Add(Control_RadioButton_NoSdState);
            Control_RadioButton_NoSdState.IsChecked = true;

            Control_RadioButton_Exist = new RadioButton();
            Control_RadioButton_Exist.Content = "Yes";
            Control_Grid_SdState.Children.Add(Control_RadioButton_Exist);

            Control_RadioButton_NotExist = new RadioButton();
            Control_RadioButton_NotExist.Content = "No";
            Control_Grid_SdState.Children.Add(Control_RadioButton_NotExist);

            Control_Canvas_DownloadState = new Canvas();
            Control_DockPanel_TypeAndTime.Children.Add(Control_Canvas_DownloadState);

            Control_Label_DownloadState = new Label();
            Control_Label_DownloadState.Content = "Download state";
            Control_Canvas_DownloadState.Children.Add(Control_Label_DownloadState);

            Control_RadioButton_NoState = new RadioButton();
            Control_RadioButton_NoState.Content = "All";
            Control_RadioButton_NoState.Checked += new RoutedEventHandler(Control_RadioButton_State_Checked);
            Control_Canvas_DownloadState.Children.Add(Control_RadioButton_NoState);
            Control_RadioButton_NoState.IsChecked = true;

            Control_RadioButton_State = new RadioButton();
            Control_RadioButton_State.Content = "Only";
            Control_RadioButton_State.Checked += new RoutedEventHandler(Control_RadioButton_State_Checked);
            Control_Canvas_DownloadState.Children.Add(Control_RadioButton_State);

            Control_Grid_State = new Grid();
            Control_Grid_State.IsEnabled = false;
            Control_Canvas_DownloadState.Children.Add(Control_Grid_State);

            Control_CheckBox_DownloadComplete = new CheckBox();
            Control_CheckBox_DownloadComplete.Content = "Downloaded";
            Control_CheckBox_DownloadComplete.Click += new RoutedEventHandler(Control_FilterCheckBox_Click);
            Control_Grid_State.Children.Add(Control_CheckBox_DownloadComplete);

            Control_CheckBox_NonDownload = new CheckBox();
            Control_CheckBox_NonDownload.Content = "Not downloaded";
            Control_CheckBox_NonDownload.Click += new RoutedEventHandler(Control_FilterCheckBox_Click);
            Control_Grid_State.Children.Add(Control_CheckBox_NonDownload);

            Control_CheckBox_PartlyDownloadPartly = new CheckBox();
            Control_CheckBox_PartlyDownloadPartly.Content = "Partly downloaded";
            Control_CheckBox_PartlyDownloadPartly.Click += new RoutedEventHandler(Control_FilterCheckBox_Click);
            Control_Grid_State.Children.Add(Control_CheckBox_PartlyDownloadPartly);

            Control_Separator = new Separator();
            Control_Panel_Filter.Children.Add(Control_Separator);

            Control_Button_Apply = new Button();
            Control_Button_Apply.Content = "Apply";
            Control_Button_Apply.Click += new RoutedEventHandler(Control_Button_Apply_Click);
            Control_Panel_Filter.Children.Add(Control_Button_Apply);

            // Playback
            Control_Panel_PlayMovie = new StackPanel();
            Control_Panel.Children.Add(Control_Panel_PlayMovie);

            Control_Grid_PlayMovie = new Grid();
            Control_Panel_PlayMovie.Children.Add(Control_Grid_PlayMovie);

            Control_Border_PlayMovieTitle = new Border();
            Control_Grid_PlayMovie.Children.Add(Control_Border_PlayMovieTitle);

            Control_Label_Play = new Label();
            Control_Label_Play.Content = "Play";
            Control_Border_PlayMovieTitle.Child = Control_Label_Play;

            Control_Border_PlayMovie = new Border();
            Control_Grid_PlayMovie.Children.Add(Control_Border_PlayMovie);

            Control_StackPanel_PlayMovie = new StackPanel();
            Control_Border_PlayMovie.Child = Control_StackPanel_PlayMovie;

            Control_Grid_PlayJpeg = new Grid();
            Control_StackPanel_PlayMovie.Children.Add(Control_Grid_PlayJpeg);

            Control_Grid_Image = new Grid();
            Control_Grid_Image.VerticalAlignment = VerticalAlignment.Top;
            Control_Grid_PlayJpeg.Children.Add(Control_Grid_Image);

            Control_Image_Jpeg = new Image();
            Control_Grid_Image.Children.Add(Control_Image_Jpeg);

            Control_Grid_MovieControl = new Grid();
            Control_Grid_MovieControl.VerticalAlignment = VerticalAlignment.Top;
            Control_Grid_PlayJpeg.Children.Add(Control_Grid_MovieControl);

            Control_Label_RecTimeTitle = new Label();
            Control_Label_RecTimeTitle.Content = "Recording time";
            Control_Grid_MovieControl.Children.Add(Control_Label_RecTimeTitle);

            Control_Label_RecTime = new Label();
            Control_Grid_MovieControl.Children.Add(Control_Label_RecTime);

            Control_Label_FrameNumber = new Label();
            Control_Grid_MovieControl.Children.Add(Control_Label_FrameNumber);

            Control_Label_PlayType = new Label();
            Control_Label_PlayType.Content = "Step by";
            Control_Grid_MovieControl.Children.Add(Control_Label_PlayType);

            Control_RadioButton_RealTime = new RadioButton();
            Control_RadioButton_RealTime.Content = "Real time";
            Control_RadioButton_RealTime.Checked += new RoutedEventHandler(Control_RadioButton_RealTime_Checked);
            Control_Grid_MovieControl.Children.Add(Control_RadioButton_RealTime);

            Control_RadioButton_Frame = new RadioButton();
            Control_RadioButton_Frame.Content = "Frame";
            Control_RadioButton_Frame.Checked += new RoutedEventHandler(Control_RadioButton_Frame_Checked);
            Control_Grid_MovieControl.Children.Add(Control_RadioButton_Frame);

            Control_Grid_MovieOpers = new Grid();
            Control_Grid_MovieControl.Children.Add(Control_Grid_MovieOpers);

            Control_Slider_Timeline = new MovieTimelineControl();
            Control_Slider_Timeline.Width = 200;
            Control_Slider_Timeline.AddHandler(Thumb.DragStartedEvent, new DragStartedEventHandler(Control_Slider_Timeline_ThumbMouseDown));
            Control_Slider_Timeline.PreviewMouseLeftButtonUp += new MouseButtonEventHandler(Control_Slider_Timeline_PreviewMouseLeftButtonUp);
            Control_Grid_MovieOpers.Children.Add(Control_Slider_Timeline);

            Control_Button_ToTop = new Button();
            Control_Button_ToTop.Content = "|<";
            Control_Button_ToTop.Click += new RoutedEventHandler(Control_Button_ToTop_Click);
            Control_Grid_MovieOpers.Children.Add(Control_Button_ToTop);

            Control_Button_FrameReverse = new Button();
            Control_Button_FrameReverse.Content = "<";
            Control_Button_FrameReverse.Click += new RoutedEventHandler(Control_Button_FrameReverse_Click);
            Control_Grid_MovieOpers.Children.Add(Control_Button_FrameReverse);

            Control_Button_QuickReverse = new Button();
            Control_Button_QuickReverse.SetResourceReference(StyleProperty, "RWButton");
            Control_Button_QuickReverse.Click += new RoutedEventHandler(Control_Button_QuickReverse_Click);
            Control_Grid_MovieOpers.Children.Add(Control_Button_QuickReverse);

            Control_Button_PlayAndStop = new Button();
            Control_Button_PlayAndStop.SetResourceReference(StyleProperty, "PlayAndStopButton");
            Control_Button_PlayAndStop.Click += new RoutedEventHandler(Control_Button_PlayAndStop_Click);
            Control_Grid_MovieOpers.Children.Add(Control_Button_PlayAndStop);

            Control_Button_QuickForward = new Button();
            Control_Button_QuickForward.SetResourceReference(StyleProperty, "FFButton");
            Control_Button_QuickForward.Click += new RoutedEventHandler(Control_Button_QuickForward_Click);
            Control_Grid_MovieOpers.Children.Add(Control_Button_QuickForward);

            Control_Button_FrameForword = new Button();
            Control_Button_FrameForword.Content = ">";
            Control_Button_FrameForword.Click += new RoutedEventHandler(Control_Button_FrameForword_Click);
            Control_Grid_MovieOpers.Children.Add(Control_Button_FrameForword);

            Control_Button_ToEnd = new Button();
            Control_Button_ToEnd.Content = ">|";
            Control_Button_ToEnd.Click += new RoutedEventHandler(Control_Button_ToEnd_Click);
            Control_Grid_MovieOpers.Children.Add(Control_Button_ToEnd);

            Control_Button_Snapshot = new Button();
            Control_Button_Snapshot.Content = "Snapshot";
            Control_Button_Snapshot.Click += new RoutedEventHandler(Control_Button_Snapshot_Click);
            Control_Grid_MovieOpers.Children.Add(Control_Button_Snapshot);

            Control_Grid_PlayH264 = new Grid();
            Control_StackPanel_PlayMovie.Children.Add(Control_Grid_PlayH264);

            Control_TextBlock_h264Count = new TextBlock();
            Control_Grid_PlayH264.Children.Add(Control_TextBlock_h264Count);

            Control_Button_ExecPlayer = new Button();
            Control_Button_ExecPlayer.Content = "Open in player";
            Control_Button_ExecPlayer.Click += new RoutedEventHandler(Control_Button_PlayH264_Click);
            Control_Grid_PlayH264.Children.Add(Control_Button_ExecPlayer);

            Control_Button_OpenH264Folder = new Button();
            Control_Button_OpenH264Folder.Content = "Open folder";
            Control_Button_OpenH264Folder.Click += new RoutedEventHandler(Control_Button_OpenH264Folder_Click);
            Control_Grid_PlayH264.Children.Add(Control_Button_OpenH264Folder);

            // Overlays
            Control_UserControl_LoginControl = new LoginControl();
            Control_UserControl_LoginControl.Closed += new LoginControl.ClosedDelegate(LoginWindowClosed);
            rootGrid.Children.Add(Control_UserControl_LoginControl);

            Control_Grid_PageDisable = new Grid();
            Control_Grid_PageDisable.Visibility = Visibility.Hidden;
            Control_Grid_PageDisable.IsVisibleChanged += new DependencyPropertyChangedEventHandler(Control_Grid_PageDisable_IsVisibleChanged);
            rootGrid.Children.Add(Control_Grid_PageDisable);

            Control_ProgressControl_Progress = new ProgressControl();
            Control_ProgressControl_Progress.Visibility = Visibility.Hidden;
            Control_ProgressControl_Progress.Width = 400;
            Control_ProgressControl_Progress.Background = SystemColors.WindowBrush;
            Control_ProgressControl_Progress.VerticalAlignment = VerticalAlignment.Center;
            Control_Grid_PageDisable.Children.Add(Control_ProgressControl_Progress);

            Control_SdCardStatus = new SdCardStatusCtrl();
            Control_SdCardStatus.Visibility = Visibility.Hidden;
            Control_SdCardStatus.Background = SystemColors.WindowBrush;
            Control_SdCardStatus.HorizontalAlignment = HorizontalAlignment.Center;
            Control_SdCardStatus.VerticalAlignment = VerticalAlignment.Center;
            rootGrid.Children.Add(Control_SdCardStatus);

            PlaceInColumns(Control_Grid_ListOpers);
            PlaceInColumns(Control_Grid_CamOpers);
            PlaceInColumns(Control_Grid_Download);
            PlaceInColumns(Control_Grid_MovieOpers);
            PlaceInRows(Control_Grid_Format);
            PlaceInRows(Control_Grid_Type);
            PlaceInRows(Control_Grid_SdState);
            PlaceInRows(Control_Grid_State);
            PlaceInRows(Control_Grid_PlayMovie);
            PlaceInRows(Control_Grid_MovieControl);
            PlaceInRows(Control_Grid_PlayH264);
            PlaceInRows(Control_Canvas_Filter, 230);
            PlaceInRows(Control_Canvas_Format, 110);
            PlaceInRows(Control_Canvas_RecType, 110);
            PlaceInRows(Control_Canvas_SdState, 110);
            PlaceInRows(Control_Canvas_DownloadState, 140);

            EndInit();
        }

        /// <summary>
        /// Places the children of a grid side by side, a column each.
        /// </summary>
        /// <param name="grid">The grid.</param>
        private static void PlaceInColumns(Grid grid)
        {
            // Only children present at call time are placed. Run twice, the method would append a
            // second set of columns.
            foreach (UIElement child in grid.Children)
            {
                // The column index is read before the new definition is added, so child n lands in
                // column n. With the three list buttons, that gives columns 0, 1 and 2 when the
                // grid starts with no columns.
                Grid.SetColumn(child, grid.ColumnDefinitions.Count);
                // Auto width makes each column as wide as its own child, so buttons keep their
                // natural size side by side.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            }
        }

        /// <summary>
        /// Places the children of a grid one under another, a row each.
        /// </summary>
        /// <param name="grid">The grid.</param>
        private static void PlaceInRows(Grid grid)
        {
            // Mirrors PlaceInColumns but stacks downward; the movie control grid's seven children
            // end up in rows 0 to 6.
            foreach (UIElement child in grid.Children)
            {
                // As with columns, the row count is read before adding. This keeps child index and
                // row index equal when the grid starts with no rows.
                Grid.SetRow(child, grid.RowDefinitions.Count);
                // Auto height lets a nested grid, such as the five type check boxes, take as much
                // height as its own rows need.
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            }
        }

        /// <summary>
        /// Places the children of a canvas one under another, a line each.
        /// </summary>
        /// <param name="canvas">The canvas.</param>
        /// <param name="width">The canvas's width.</param>
        private static void PlaceInRows(Canvas canvas, double width)
        {
            // A Canvas does not size itself from its children, so without a set width it would
            // take no space in the dock panel beside the other canvases.
            canvas.Width = width;
            // Canvas.Left is never set here, so every child stays at the left edge and only the
            // top offset differs.
            for (int i = 0; i < canvas.Children.Count; i++)
            {
                // Each child counts as one 24-unit line whatever its height. In the type canvas
                // the label sits at 0, All at 24, Only at 48, and the check-box grid starts at 72
                // and runs below.
                Canvas.SetTop(canvas.Children[i], i * 24);
            }
        }
    }
}
