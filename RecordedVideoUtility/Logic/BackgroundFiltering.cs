using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Selnevel.Common.Tools;
using Selnevel.RecordedVideoUtility.Data;
using Selnevel.RecordedVideoUtility.Logic.Util;
using Selnevel.RecordedVideoUtility.UI;

namespace Selnevel.RecordedVideoUtility.Logic
{
    /// <summary>
    /// Background process that filters and sorts the movie list
    /// </summary>
    internal class BackgroundFiltering : IBackground
    {
        /// <summary>
        /// this argument
        /// </summary>
        private BackgroundBaseData argument;

        /// <summary>
        /// error message code
        /// </summary>
        public SDCardMessageBox.MessageCode ErrorMessageCode { get; set; }

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="arg">The argument given to this class</param>
        public BackgroundFiltering(BackgroundBaseData arg)
        {
            argument = arg;
        }

        /// <summary>
        /// this method executing the filtering process
        /// </summary>
        /// <param name="worker">Background worker object</param>
        /// <returns>is true if the process is success. Otherwise false.</returns>
        public bool Dowork(BackgroundWorker worker)
        {
            // Returns false without disabling or changing the list.
            if (worker == null)
            {
                return false;
            }

            // argument setting
            FilterSettingData filterSetting = argument.GetData(BackgroundBaseData.DataType.FILTERSETTING) as FilterSettingData;
            ListView movieListControl = argument.GetData(BackgroundBaseData.DataType.MOVIELISTCONTROL) as ListView;
            UI.MovieListViewColumn.ColumnDataType sortType = (UI.MovieListViewColumn.ColumnDataType)argument.GetData(BackgroundBaseData.DataType.SORTTYPE);
            MovieListSorter.SortDirection sortDirection = (MovieListSorter.SortDirection)argument.GetData(BackgroundBaseData.DataType.SORTDIRECTION);

            // Dowork runs on the worker thread, and WPF controls may only be touched from their
            // dispatcher thread. Invoke blocks until the list is disabled, so the user cannot
            // interact with it while it is rebuilt.
            movieListControl.Dispatcher.Invoke(DispatcherPriority.Input, new Action(() =>
            {
                movieListControl.IsEnabled = false;
            }));

            List<IndexData> filteredIndexDataList = new List<IndexData>();
            RiUtilityGlobal.Instance.IndexMng.GetFilteredDataList(filterSetting, ref filteredIndexDataList);

            // The sort runs here on the worker thread, so the UI thread only adds the items.
            filteredIndexDataList.Sort(new MovieListSorter(sortType, sortDirection));

            // Clearing, refilling and re-enabling happen in one dispatcher call, so the list is
            // never shown half-filled.
            movieListControl.Dispatcher.Invoke(DispatcherPriority.Input, new Action(() =>
            {
                movieListControl.Items.Clear();
                foreach (IndexData indexData in filteredIndexDataList)
                {
                    movieListControl.Items.Add(indexData);
                }
                // An empty result has no first item to scroll to.
                if (movieListControl.Items.Count > 0)
                {
                    movieListControl.ScrollIntoView(movieListControl.Items[0]);
                }
                movieListControl.IsEnabled = true;
            }));

            return true;
        }

        /// <summary>
        /// Get Error message code
        /// </summary>
        /// <returns>error message code</returns>
        public SDCardMessageBox.MessageCode GetErrorMsgCode()
        {
            // Always returns the same code, whatever went wrong.
            return SDCardMessageBox.MessageCode.Error_UpdateFailed;
        }
    }
}
