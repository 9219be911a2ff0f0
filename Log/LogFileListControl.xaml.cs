/*
 * Backs a WPF panel that lists log files and lets the user download one from either camera RAM or
 * the SD card through the application's shared DownloadInfo object. Switching the source radio
 * button requests a new file list and hides the panel; the list is filled later through
 * RefreshLogFileListView. Download and Cancel also hide the panel. IsRAMSelected carries the
 * chosen source across hide and show cycles, so Visible_Changed can restore the matching radio
 * button. Of the handlers shown, only Cancel raises DownloadingControlHiddenEvent.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using Selnevel.Common.NetWork.WVData;

namespace Selnevel.AdminTool.Log
{
    /// <summary>
    /// LogFileListControl.xaml の相互作用ロジック
    /// </summary>
    public partial class LogFileListControl
    {
        #region delegate
        public delegate void DownloadingControlHidden();
        public delegate void SetDataFrom(LogDataFromEnum eGetFrom);
        #endregion

        #region Event
        public event DownloadingControlHidden DownloadingControlHiddenEvent;
        #endregion

        #region const

        public enum DownloadOperEnum
        {
            None = 0,
            ReloadFileBtn,
            PreviousFileBtn,
            NextFileBtn,
            DownloadBtn,
            RAMToggleBtn,
            SDToggleBtn,
        }
        #endregion

        #region member valuable
        /// <summary>
        /// The toggle handlers and Cancel write this flag, and Visible_Changed and the toggle
        /// handlers read it; it starts true, matching the RAM default of LogFileFrom.
        /// </summary>
        public bool IsRAMSelected = true;
        public LogDataFromEnum LogFileFrom = LogDataFromEnum.FromCameraRAM;
        /// <summary>
        /// Of the handlers shown, only the two source toggles assign this field.
        /// </summary>
        public DownloadOperEnum DownloadOper = DownloadOperEnum.None;
        #endregion

        #region Constructor & Function
        public LogFileListControl()
        {
            this.InitializeComponent();
        }

        void Visible_Changed(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.Visibility == Visibility.Visible)
            {
                if (IsRAMSelected)
                {
                    // If this button's handler runs in response, it finds IsRAMSelected already
                    // true and requests no new list.
                    Control_RadioButton_RAM.IsChecked = true;
                }
                else
                {
                    Control_RadioButton_SD.IsChecked = true;
                }
            }
        }  

        #endregion

        #region control Event
        private void LV_LogFileView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Download is enabled only while a row is selected, which lets Download_Clicked cast
            // SelectedItem directly.
            if (0 == Control_ListView_LogFileList.SelectedItems.Count)
            {
                Control_Button_Download.IsEnabled = false;
            }
            else
            {
                Control_Button_Download.IsEnabled = true;
            }
        }

        private void Download_Clicked(object sender, RoutedEventArgs e)
        {
            //Change visibility status
            this.Visibility = Visibility.Hidden;

            //Get file name
            String strFileName = ((FileProperty)this.Control_ListView_LogFileList.SelectedItem).FileName;
            // The checked radio button picks the source here; the choice is stored in LogFileFrom
            // so that Cancel can restore IsRAMSelected from it.
            if (Control_RadioButton_RAM.IsChecked.Value)
            {
                //set file from operation
                this.LogFileFrom = LogDataFromEnum.FromCameraRAM;
                //Request download
                DownloadInfoManagement infoDownload = ((App)Application.Current).DownloadInfo;
                infoDownload.DownloadFileDataFromRAM(strFileName);
            }
            else
            {
                //set file from operation
                this.LogFileFrom = LogDataFromEnum.FromCameraSD;
                //Request download
                DownloadInfoManagement infoDownload = ((App)Application.Current).DownloadInfo;
                infoDownload.DownloadFileDataFromSDCard(strFileName);
            }
        }

        private void Cancel_Clicked(object sender, RoutedEventArgs e)
        {
            this.Visibility = Visibility.Hidden;
            // FromLocal counts as RAM, so after a local source the panel reopens with RAM checked.
            if ((LogDataFromEnum.FromCameraRAM == this.LogFileFrom) || (LogDataFromEnum.FromLocal == this.LogFileFrom))
            {
                IsRAMSelected = true;
            } 
            else
            {
                IsRAMSelected = false;
            }

            // The check avoids invoking the event when nothing has subscribed to it.
            if (null != DownloadingControlHiddenEvent)
            {
                DownloadingControlHiddenEvent();
            }
        }

        private void DownloadFromRAM_Clicked(object sender, RoutedEventArgs e)
        {
            DownloadOper = DownloadOperEnum.RAMToggleBtn;
            // A list is requested only when the source actually changes; clicking RAM while RAM is
            // already selected just records the operation and leaves the panel visible.
            if (IsRAMSelected == false)
            {
                ((App)Application.Current).DownloadInfo.DownloadFileListFromRAM ();
                IsRAMSelected = true;
                this.Visibility = Visibility.Hidden;
            }
        }

        private void DownloadFromSD_Clicked(object sender, RoutedEventArgs e)
        {
            DownloadOper = DownloadOperEnum.SDToggleBtn;
            // Mirrors the RAM handler: a list is requested only when switching away from RAM.
            if (IsRAMSelected == true)
            {
                ((App)Application.Current).DownloadInfo.DownloadFileListFromSDCard();
                IsRAMSelected = false;
                this.Visibility = Visibility.Hidden;
            }
        }
        #endregion

        #region Reload File List
        public void RefreshLogFileListView(List<FileProperty> validFileList)
        {
            // Old rows are removed first so that each refresh shows only the new list.
            if (0 != this.Control_ListView_LogFileList.Items.Count)
            {
                this.Control_ListView_LogFileList.Items.Clear();
            }

            if ((null != validFileList) && (0 != validFileList.Count))
            {
                for (int i = 0; i < validFileList.Count; i++)
                {
                    this.Control_ListView_LogFileList.Items.Add(validFileList[i]);
                }

                if (0 != this.Control_ListView_LogFileList.Items.Count)
                {
                    // Selecting the first row makes Download usable at once; for example, with
                    // three files row 0 is selected and the button is enabled.
                    this.Control_ListView_LogFileList.SelectedIndex = 0;
                    Control_Button_Download.IsEnabled = true;
                }
                else
                {
                    Control_Button_Download.IsEnabled = false;
                }
            }
            else
            {
                // A null or empty list leaves the view empty and Download disabled.
                Control_Button_Download.IsEnabled = false;
            }
        }
        #endregion
    }
}
