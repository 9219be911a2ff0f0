/*
 * Deletes files on external media through the -wvdata-/ExFileDelete command, selected either by an
 * ID list or by a file type with an optional timestamp range. Both public Delete overloads wrap
 * their arguments in an ExFileDeleteParameter and pass it to the private Delete, which builds the
 * request path, sends it, drains the reply and disconnects. Nothing is reported back to the
 * caller: a request that cannot be built, or a Connect that returns false, ends silently, and only
 * exceptions signal failure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Selnevel.Common.NetWork;
using System.ComponentModel;

namespace Selnevel.RecordedVideoUtility.Logic.Network
{
    /// <summary>
    /// 外部メディアのファイル送受信する
    /// Name wdvataはlogical性を持っていないために、WvDataExFileData.cs のファイルにはLogicalは省略します。
    /// </summary>
    internal class WvDataExFileDelete : HttpProtocol
    {
        /// <summary>
        /// ID={0} receives the IDs joined with ':', for example ID=A1:B2.
        /// </summary>
        private const string URI_WVDATA_EXFILEDELETE = "-wvdata-/ExFileDelete?ID={0}";
        private const string URI_WVDATA_EXFILEDELETE_DATE = "-wvdata-/ExFileDelete?type={0}&date={1}:{2}";

        private const string CONTENT_TYPE_TEXT = "Content-Type: text/plain";

        private const int RESPONSE_BAD_REQUEST = 400;
        private const int RESPONSE_NOT_FOUND = 404;
        private const int RESPONSE_ERROR = 500;
        private const int RESPONSE_DONE_COMMAND = 503;

        /// <summary>
        /// リクエスト設定
        /// </summary>
        private RequestSettings requestSettings = new RequestSettings();

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public WvDataExFileDelete(ConnectionData connectData)
            : base(connectData)
        {
            // BackgroundWorkerのコンストラクタにバックグラウンドで行う処理を行います宣言する必要があります。
            backgroundWorker = new BackgroundWorker();

            // The same RequestSettings instance serves every Delete call on this object.
            requestSettings.ConnectTimeout = CameraCommunicator.CONNECT_TIMEOUT;
            requestSettings.ReadTimeout = 300000;
            requestSettings.WriteTimeout = 300000;
        }

        /// <summary>
        /// IDリストでファイルを削除する。
        /// </summary>
        /// <param name="idList">削除するファイルIDのリスト</param>
        public void Delete(List<string> idList)
        {
            // A null list falls through to the type branch, where type O yields no command and the
            // call returns without sending anything.
            ExFileDeleteParameter parameter = new ExFileDeleteParameter(idList);
            Delete(parameter);
        }

        /// <summary>
        /// ファイルタイプが指定したタイムスタンプ範囲に一致するファイルを削除する
        /// </summary>
        /// <param name="type">削除するファイルタイプ</param>
        /// <param name="fromDate">削除するファイルタイムスタンプ開始</param>
        /// <param name="toDate">削除するファイルタイムスタンプ終了</param>
        public void Delete(ExFileType type, DateTime fromDate, DateTime toDate)
        {
            // Passing DateTime.MinValue for either bound leaves that side of the date range empty.
            ExFileDeleteParameter parameter = new ExFileDeleteParameter(type, fromDate, toDate);
            Delete(parameter);
        }

        /// <summary>
        /// ファイルを削除する。
        /// </summary>
        /// <param name="parameter">削除するファイルのパラメータ</param>
        private void Delete(ExFileDeleteParameter parameter)
        {
            // コマンドの送信
            string command = GetCommandString(parameter);

            // A null command means type O without IDs; returning here happens before the try
            // block, so Disconnect is not called.
            if (string.IsNullOrEmpty(command))
            {
                return;
            }

            try
            {
                // 通信処理
                if (Connect(command, requestSettings))
                {
                    // The reply text is read and discarded without inspection, so the caller
                    // learns nothing of the device's answer.
                    ReadAllString();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // Runs after both a normal read and a rethrown exception.
                Disconnect();
            }
        }

        /// <summary>
        /// 削除用コマンド文字列を作る
        /// </summary>
        /// <param name="parameter">パラメータ</param>
        /// <returns>作成したコマンド文字列</returns>
        private string GetCommandString(ExFileDeleteParameter parameter)
        {
            string command = null;

            if (parameter != null)
            {
                if (parameter.idList != null)
                {
                    // An empty list still builds a command, ending in ID= with no value.
                    string id = string.Join(":", parameter.idList.ToArray());
                    command = string.Format(URI_WVDATA_EXFILEDELETE, id);
                }
                else
                {
                    // ファイル分類、日時指定削除用URIを生成
                    if (parameter.type == ExFileType.O)
                    {
                        // ファイル分類と日時指定どちらでもない場合は何もしない
                        return command;
                    }

                    string type = parameter.type.ToString();
                    string fromdate = "";
                    string todate = "";

                    if (parameter.fromDate != ExFileDeleteParameter.NULL_DATETIME)
                    {
                        fromdate = string.Format("{0:0000}{1:00}{2:00}{3:00}{4:00}{5:00}", parameter.fromDate.Year, parameter.fromDate.Month, parameter.fromDate.Day, parameter.fromDate.Hour, parameter.fromDate.Minute, parameter.fromDate.Second);
                    }
                    if (parameter.toDate != ExFileDeleteParameter.NULL_DATETIME)
                    {
                        todate = string.Format("{0:0000}{1:00}{2:00}{3:00}{4:00}{5:00}", parameter.toDate.Year, parameter.toDate.Month, parameter.toDate.Day, parameter.toDate.Hour, parameter.toDate.Minute, parameter.toDate.Second);
                    }
                    // The date URI is used even when both bounds are unset, giving date=: alone; a
                    // set fromDate with no toDate gives its 14-digit yyyyMMddHHmmss stamp followed
                    // by a bare colon.
                    command = string.Format(URI_WVDATA_EXFILEDELETE_DATE, type, fromdate, todate);
                }
            }

            return command;
        }

        /// <summary>
        /// 外部メディアのファイル削除のパラメータ
        /// </summary>
        private class ExFileDeleteParameter
        {
            /// <summary>
            /// ファイルIDのリスト
            /// </summary>
            public List<string> idList { get; set; }

            /// <summary>
            /// ファイルタイプ
            /// </summary>
            public ExFileType type { get; set; }

            /// <summary>
            /// タイムスタンプ開始日時
            /// </summary>
            public DateTime fromDate { get; set; }

            /// <summary>
            /// タイムスタンプ終了日時
            /// </summary>
            public DateTime toDate { get; set; }

            /// <summary>
            /// NULLと同等として使うDateTime
            /// </summary>
            public static readonly DateTime NULL_DATETIME = new DateTime(0);// year 0001, month 01, day 01, hour 00, minute 00, second 00 , millisecond 000

            /// <summary>
            /// コンストラクタ
            /// </summary>
            public ExFileDeleteParameter()
            {
                // These defaults are the values GetCommandString treats as nothing to delete.
                this.idList = null;
                this.type = ExFileType.O;
                this.fromDate = NULL_DATETIME;
                this.toDate = NULL_DATETIME;
            }

            /// <summary>
            /// コンストラクタ
            /// </summary>
            public ExFileDeleteParameter(List<string> idList)
            {
                this.idList = idList;
                this.type = ExFileType.O;
                this.fromDate = NULL_DATETIME;
                this.toDate = NULL_DATETIME;
            }

            /// <summary>
            /// コンストラクタ
            /// </summary>
            public ExFileDeleteParameter(ExFileType type, DateTime fromDate, DateTime toDate)
            {
                this.idList = null;
                this.type = type;
                this.fromDate = fromDate;
                this.toDate = toDate;
            }
        }
    }
}
