/*
 * Deletes the selected recordings from the camera's SD card on a background worker, then rebuilds
 * the local state. Dowork checks the session and card status, then for each entry deletes its time
 * range through the camera communicator. It removes the entry from the SD index and, if the entry
 * was never downloaded, from the list view through the UI dispatcher. Once past the worker check,
 * the finally block always merges the card index, refills and re-sorts the list view under the
 * current filter, and saves the index, so the view is refreshed even after a failure. DeleteExcept
 * maps exceptions to the code returned by GetErrorMsgCode.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

using System.Windows.Controls;
using Selnevel.RecordedVideoUtility.Data;
using Selnevel.RecordedVideoUtility.UI;
using static Selnevel.RecordedVideoUtility.UI.MovieListViewColumn;
using Selnevel.RecordedVideoUtility.Logic.Util;
using System.Windows;
using System.Threading;
using System.Net;
using System.Windows.Threading;

namespace Selnevel.RecordedVideoUtility.Logic
{
    /// <summary>
    /// 動作モード”動画の削除”のための別スレッドで実行するクラスです。
    /// </summary>
    internal class BackgroundDelete : IBackground
    {
        private BackgroundBaseData argument;

        // エラー時のメッセージコード
        public SDCardMessageBox.MessageCode ErrorMessageCode { get; set; }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="arg">引数セット済みのインスタンス。</param>
        public BackgroundDelete(BackgroundBaseData arg)
        {
            this.argument = arg;
            // Default code reported when DeleteMovie returns false, since that path sets no code
            // of its own.
            ErrorMessageCode = SDCardMessageBox.MessageCode.Error_ConnectingCameraFailed;
        }

        #region public
        /// <summary>
        /// 別スレッドで実行する動画を削除するメソッド。
        /// </summary>
        /// <param name="worker">この処理の実行中に保持するワーカスレッド。</param>
        /// <returns>処理の成否 成功:true 失敗:false</returns>
        public Boolean Dowork(BackgroundWorker worker)
        {
            // This return sits before the try, so the index merge, list refresh and save in the
            // finally block do not run.
            if (null == worker)
            {
                return false;
            }

            // パラメータの取得
            List<IndexData> deleteList = this.argument.GetData(BackgroundBaseData.DataType.INDEXDATALIST) as List<IndexData>;
            ListView listView_MovieList = this.argument.GetData(BackgroundBaseData.DataType.MOVIELISTCONTROL) as ListView;
            ProgressControl progress = this.argument.GetData(BackgroundBaseData.DataType.PROGRESSCONTROL) as ProgressControl;
            FilterSettingData filterSettingData = this.argument.GetData(BackgroundBaseData.DataType.FILTERSETTING) as FilterSettingData;
            // Cast directly instead of with as, so a missing sort setting throws here, outside the
            // try and before anything is deleted.
            var columnType = (ColumnDataType)this.argument.GetData(BackgroundBaseData.DataType.SORTTYPE);
            var sortDirection = (MovieListSorter.SortDirection)this.argument.GetData(BackgroundBaseData.DataType.SORTDIRECTION);

            // セッションの確認//////////////////////////////////
            Boolean result = false;
            try
            {
                // セッションが再構築が必要とされているか確認
                if (false == RiUtilityGlobal.Instance.CameraCommunicator.Exmem.CheckSession())
                {
                    this.ErrorMessageCode = SDCardMessageBox.MessageCode.Warning_UrgedRestart;
                    return false;
                }

                // カードの状態取得
                SDCardMessageBox.MessageCode ret = RiUtilityGlobal.Instance.CameraCommunicator.CheckSdStatus();

                if (SDCardMessageBox.MessageCode.None != ret)
                {
                    this.ErrorMessageCode = ret;
                    return false;
                }


                // プログレス初期化
                progress.Dispatcher.Invoke(DispatcherPriority.Input, new Action(() =>
                {
                    progress.ProgressMaximum = deleteList.Count();
                }));
                worker.ReportProgress((int)ProgressReportType.INITIALIZE);

                //// 削除///////////////////////////////////////////
                var controller = RiUtilityGlobal.Instance.CameraCommunicator;

                foreach (var indexData in deleteList)
                {
                    // キャンセルチェック
                    if (worker.CancellationPending)
                    {
                        // A break leads on to result = true, so a cancelled run reports success
                        // for the entries already deleted.
                        break;
                    }

                    (System.Windows.Application.Current as App).StopSendingAck = false;
                    // The flag is cleared for every entry and set only for STRM entries, so it
                    // reflects the entry currently being deleted.
                    if (indexData.RecordType == BaseMovieData.RecType.STRM)
                    {
                        // 録画中の指定がされている場合、Ackの送信を止める
                        (System.Windows.Application.Current as App).StopSendingAck = true;
                    }

                    // プログレス更新
                    worker.ReportProgress((int)ProgressReportType.DOING);

                    // 削除対象ファイルの日付を取得
                    DateTime beginTime = indexData.SdIndexData.ImageList.Min<BaseMovieData.ImageId, DateTime>(x => x.Date);
                    // The deletion range runs from the earliest to the latest frame date on the
                    // card. An entry with an empty ImageList makes Min throw, and the catch maps
                    // that to Error_Other.
                    DateTime endTime = indexData.SdIndexData.ImageList.Max<BaseMovieData.ImageId, DateTime>(x => x.Date);

                    result = false;
                    // 削除

                    result = controller.DeleteMovie(indexData.RecordType, beginTime, endTime);
                    // A refused deletion stops the run with the default connection code; entries
                    // deleted earlier stay deleted.
                    if (false == result)
                    {
                        return false;
                    }

                    // Index情報を更新
                    RiUtilityGlobal.Instance.IndexMng.RemoveSdIndexData(indexData);

                    //UIから削除
                    if (indexData.PcExist == IndexData.DownloadedType.NOTDOWNLOAD)
                    {
                        // Entries with a PC copy stay listed because they still exist locally; the
                        // finally block rebuilds the list from the index either way.
                        listView_MovieList.Dispatcher.Invoke(DispatcherPriority.Input, new Action(() =>
                        {
                            listView_MovieList.Items.Remove(indexData);
                        }));
                    }
                }
                result = true;
            }
            catch (Exception ex)
            {
                this.DeleteExcept(ex);
            }
            finally
            {
                // カード上にあるIndexを統合する
                if (false == RiUtilityGlobal.Instance.IndexMng.Merge(true, true))
                {
                    // 削除だけ成功して、マージに失敗した場合は、マージエラーを表示する。
                    if (true == result)
                    {
                        // Merge and save errors replace the code only when the deletion had
                        // succeeded, so the first failure's code is the one reported.
                        this.ErrorMessageCode = RiUtilityGlobal.Instance.IndexMng.ErrorMessageCode;
                        result = false;
                    }
                }

                // Indexに合わせてリストビューを更新
                List<IndexData> indexDataList = new List<IndexData>(RiUtilityGlobal.Instance.IndexMng.DataList);
                // If any filter field is active, the list comes from GetFilteredDataList;
                // otherwise every entry in the index is shown.
                if (null != filterSettingData.StartDate ||
                    null != filterSettingData.EndDate ||
                    0 < filterSettingData.Codec.Count ||
                    0 < filterSettingData.RecordType.Count ||
                    null != filterSettingData.ExistInCamera ||
                    0 < filterSettingData.Download.Count)
                {
                    indexDataList = null;
                    RiUtilityGlobal.Instance.IndexMng.GetFilteredDataList(filterSettingData, ref indexDataList);
                }
                // Sorting by the caller's column and direction keeps the refreshed list in the
                // order the user had chosen.
                indexDataList.Sort(new MovieListSorter(columnType, sortDirection));
                UtilFunction.RenewalListView(listView_MovieList, indexDataList);

                //可能な限りIndexファイルを残すようにする。
                if (RiUtilityGlobal.Instance.IndexMng.SaveIndex(RiUtilityGlobal.Instance.HostDownloadFolderPath) == false)
                {
                    // セーブ失敗
                    if (true == result)
                    {
                        this.ErrorMessageCode = RiUtilityGlobal.Instance.IndexMng.ErrorMessageCode;
                        result = false;
                    }
                }

            }
            return result;
        }
        #endregion

        #region IBackground メンバー

        public SDCardMessageBox.MessageCode GetErrorMsgCode()
        {
            return this.ErrorMessageCode;
        }

        #endregion

        #region private
        /// <summary>
        /// Starts from the generic connection error and refines it, with later checks overriding
        /// earlier ones. For example, a WebException whose Status is Timeout ends as
        /// Warning_UrgedRestart, whatever its HTTP response mapped to.
        /// </summary>
        private void DeleteExcept(Exception exp)
        {
            this.ErrorMessageCode = SDCardMessageBox.MessageCode.Error_Connection;
            if (exp is WebException)
            {
                if (((WebException)exp).Response is HttpWebResponse)
                {
                    switch (((HttpWebResponse)((WebException)exp).Response).StatusCode)
                    {
                    case HttpStatusCode.Unauthorized:
                        {
                            this.ErrorMessageCode = SDCardMessageBox.MessageCode.Warning_PasswordChanged;
                            break;
                        }

                    case HttpStatusCode.OK:
                        {
                            // With HTTP 200 the status is read from the message: the three
                            // characters after the 17-character prefix are compared, and only 501
                            // or 508 change the code. Any other value leaves Error_Connection.
                            if (((WebException)exp).Message.StartsWith("Livescope-Status:"))
                            {
                                switch (((WebException)exp).Message.Substring(17, 3))
                                {
                                case "501":
                                case "508":
                                    {
                                        this.ErrorMessageCode = SDCardMessageBox.MessageCode.Warning_UrgedRestart;
                                        break;
                                    }
                                }
                            }

                            break;
                        }

                    case HttpStatusCode.ProxyAuthenticationRequired:
                        {
                            this.ErrorMessageCode = SDCardMessageBox.MessageCode.Warning_PasswordChanged;
                            break;
                        }

                    default:
                        {
                            this.ErrorMessageCode = SDCardMessageBox.MessageCode.Error_ConnectingCameraFailed;
                            break;
                        }
                    }
                }
                // Checked after the response mapping, so a timeout overrides any code chosen from
                // the HTTP status.
                switch (((WebException)exp).Status)
                {
                case WebExceptionStatus.Timeout:
                    {
                        this.ErrorMessageCode = SDCardMessageBox.MessageCode.Warning_UrgedRestart;
                        break;
                    }
                }
                // This exact message text overrides every earlier mapping.
                if ("Exmem : Error Other" == exp.Message)
                {
                    this.ErrorMessageCode = SDCardMessageBox.MessageCode.Error_ConnectingCameraFailed;
                }
            }
            else
            {
                // Any non-web exception, including the Min failure on an empty frame list, maps to
                // Error_Other.
                this.ErrorMessageCode = SDCardMessageBox.MessageCode.Error_Other;
            }
        }
        #endregion
    }
}
