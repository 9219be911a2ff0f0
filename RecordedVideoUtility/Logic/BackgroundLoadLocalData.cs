/*
 * Loads an index entry's local movie files on a worker thread and sizes the playback slider to
 * match. Dowork disables the movie grid through its dispatcher and calls Load on the entry's
 * LocalIndexData. On success it sets the slider maximum from the images in the entry's range, then
 * enables the grid again whether or not loading failed. An exception is turned into an error code
 * by LoadLocalExcept and read back through GetErrorMsgCode.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Windows.Threading;
using Selnevel.RecordedVideoUtility.Data;
using Selnevel.RecordedVideoUtility.Logic.Util;
using Selnevel.RecordedVideoUtility.UI;

namespace Selnevel.RecordedVideoUtility.Logic
{
    /// <summary>
    /// Background process that loads the local movie data
    /// </summary>
    internal class BackgroundLoadLocalData : IBackground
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
        public BackgroundLoadLocalData(BackgroundBaseData arg)
        {
            argument = arg;
            // Default code, also set for file-access and I/O failures; it is left in place even
            // when Dowork succeeds.
            ErrorMessageCode = SDCardMessageBox.MessageCode.Warning_NotFoundDownloadData;
        }

        /// <summary>
        /// this method executing the local data loading process
        /// </summary>
        /// <param name="worker">Background worker object</param>
        /// <returns>is true if the process is success. Otherwise false.</returns>
        public bool Dowork(BackgroundWorker worker)
        {
            if (worker == null)
            {
                return false;
            }

            // argument setting
            IndexData indexData = argument.GetData(BackgroundBaseData.DataType.INDEXDATA) as IndexData;
            Slider sliderControl = argument.GetData(BackgroundBaseData.DataType.SLIDERCONTROL) as Slider;
            // This unboxing cast runs before the try block, so a missing flag throws to the caller
            // before the grid is disabled.
            bool isRealTimePlay = (bool)argument.GetData(BackgroundBaseData.DataType.IS_REALTIMEPLAY);
            Grid movieGrid = argument.GetData(BackgroundBaseData.DataType.MOVIEGRID) as Grid;

            movieGrid.Dispatcher.Invoke(DispatcherPriority.Input, new Action(() =>
            {
                movieGrid.IsEnabled = false;
            }));
            bool result = true;
            try
            {
                // When Load returns false the slider is left unchanged and Dowork still returns
                // true.
                if (indexData.LocalIndexData.Load(worker))
                {
                    if (sliderControl != null)
                    {
                        sliderControl.Dispatcher.Invoke(DispatcherPriority.Input, new Action(() =>
                        {
                            List<Data.BaseMovieData.ImageId> inRangeImageList = indexData.LocalIndexData.GetInRangeImageIdList(indexData);
                            // In real-time play the maximum is the total time of the in-range
                            // images, truncated to an integer; otherwise it is the last image
                            // index, so 5 images give 4 and an empty list gives 0 rather than -1.
                            if (isRealTimePlay == true)
                            {
                                sliderControl.Maximum = (int)(indexData.LocalIndexData.GetLocalDataTotalTime(inRangeImageList));
                            }
                            else
                            {
                                sliderControl.Maximum = Math.Max(inRangeImageList.Count - 1, 0);
                            }
                        }));
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is mapped to a code and not rethrown, so the grid below is
                // re-enabled on failure as well.
                LoadLocalExcept(ex);
                result = false;
            }
            movieGrid.Dispatcher.Invoke(DispatcherPriority.Input, new Action(() =>
            {
                movieGrid.IsEnabled = true;
            }));
            return result;
        }

        /// <summary>
        /// Get Error message code
        /// </summary>
        /// <returns>error message code</returns>
        public SDCardMessageBox.MessageCode GetErrorMsgCode()
        {
            return ErrorMessageCode;
        }

        /// <summary>
        /// Get argument
        /// </summary>
        /// <returns>argument object</returns>
        public BackgroundBaseData GetArgument()
        {
            return argument;
        }

        /// <summary>
        /// Exception handling of the local data loading
        /// </summary>
        /// <param name="exp">exception</param>
        private void LoadLocalExcept(Exception exp)
        {
            // Only file-access and I/O exceptions map to the not-found warning; every other
            // exception becomes Error_Other.
            if (exp is UnauthorizedAccessException || exp is IOException)
            {
                this.ErrorMessageCode = SDCardMessageBox.MessageCode.Warning_NotFoundDownloadData;
            }
            else
            {
                this.ErrorMessageCode = SDCardMessageBox.MessageCode.Error_Other;
            }
            return;
        }
    }
}
