/*
 * Fetches the list of files of one type on external media through -wvdata-/ExFileList, optionally
 * limited to a timestamp range, and returns the reply lines as strings. GetList builds the request
 * path with GetCommandString, reads lines until an empty one, and disconnects afterwards on every
 * path.
 */
using System;
using System.Collections.Generic;
using Selnevel.Common.NetWork;
using System.ComponentModel;

namespace Selnevel.RecordedVideoUtility.Logic.Network
{
    /// <summary>
    /// 外部メディアのファイルリストを送受信するクラス
    /// Name wdvataはlogical性を持っていないために、WvDataExFileData.cs のファイルにはLogicalは省略します。
    /// </summary>
    internal class WvDataExFileList : HttpProtocol
    {
        private const string URI_WVDATA_EXFILELIST = "-wvdata-/ExFileList?type={0}";
        /// <summary>
        /// Used only when at least one bound is set; otherwise the type-only form above is sent.
        /// </summary>
        private const string URI_WVDATA_EXFILELIST_DATE = "-wvdata-/ExFileList?type={0}&date={1}:{2}";

        private const string CONTENT_TYPE_TEXT = "Content-Type: text/plain";

        private const string RESPONSE_PREFIX = "HTTP/";
        private const string RESPONSE_OK = "200";
        private const string RESPONSE_BAD_REQUEST = "400";
        private const string RESPONSE_ERROR = "500";
        private const string RESPONSE_DONE_COMMAND = "503";

        /// <summary>
        /// リクエスト設定
        /// </summary>
        private RequestSettings requestSettings = new RequestSettings();

        /// <summary>
        /// 日付NULL値
        /// </summary>
        private static readonly DateTime NULL_DATETIME = new DateTime(0); // year 0001, month 01, day 01, hour 00, minute 00, second 00 , millisecond 000

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public WvDataExFileList(ConnectionData connectData)
            : base(connectData)
        {
            // BackgroundWorkerのコンストラクタにバックグラウンドで行う処理を行います宣言する必要があります。
            backgroundWorker = new BackgroundWorker();

            requestSettings.ConnectTimeout = CameraCommunicator.CONNECT_TIMEOUT;
            requestSettings.ReadTimeout = 300000;
            requestSettings.WriteTimeout = 300000;
        }

        /// <summary>
        /// ファイルタイプごとのファイルリストを取得する
        /// </summary>
        /// <param name="type">取得するファイルタイプ</param>
        public List<string> GetList(ExFileType type)
        {
            // MinValue on both bounds makes GetCommandString choose the type-only URI.
            return GetList(type, NULL_DATETIME, NULL_DATETIME);
        }

        /// <summary>
        /// ファイルタイプが指定したタイムスタンプ範囲に一致するファイルのファイルリストを取得する
        /// </summary>
        /// <param name="type">取得するファイルタイプ</param>
        /// <param name="fromDate">取得するファイルタイムスタンプ開始</param>
        /// <param name="toDate">取得するファイルタイムスタンプ終了</param>
        public List<string> GetList(ExFileType type, DateTime fromDate, DateTime toDate)
        {
            // コマンドの送信
            string command = GetCommandString(type, fromDate, toDate);

            if (string.IsNullOrEmpty(command))
            {
                // null signals type O, as opposed to the empty list returned when Connect fails or
                // the reply has no lines.
                return null;
            }

            List<string> imageList = new List<string>();

            try
            {
                // 通信処理
                if (Connect(command, requestSettings))
                {
                    string line = string.Empty;

                    // Each non-empty line becomes one entry, in reply order; the first empty line
                    // ends the list, and nothing after it is read.
                    while (string.Empty != (line = ReadLine()))
                    {
                        imageList.Add(line);
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // Disconnects after a normal read, and also before a rethrown exception leaves the
                // method.
                Disconnect();
            }

            return imageList;
        }

        /// <summary>
        /// リスト取得用コマンド文字列を作る
        /// </summary>
        /// <param name="type">パラメータ</param>
        /// <returns>作成したコマンド文字列</returns>
        private string GetCommandString(ExFileType type, DateTime fromDate, DateTime toDate)
        {
            string command = null;

            if (type == ExFileType.O)
            {
                return command;
            }

            // The enum member name is sent as is in the type parameter.
            string typeStr = type.ToString();
            string fromDateStr = "";
            string toDateStr = "";

            if (fromDate != NULL_DATETIME)
            {
                fromDateStr = string.Format("{0:0000}{1:00}{2:00}{3:00}{4:00}{5:00}", fromDate.Year, fromDate.Month, fromDate.Day, fromDate.Hour, fromDate.Minute, fromDate.Second);
            }
            if (toDate != NULL_DATETIME)
            {
                toDateStr = string.Format("{0:0000}{1:00}{2:00}{3:00}{4:00}{5:00}", toDate.Year, toDate.Month, toDate.Day, toDate.Hour, toDate.Minute, toDate.Second);
            }
            // For example, fromDate set and toDate unset gives the date URI with the 14-digit
            // yyyyMMddHHmmss stamp before the colon and nothing after it.
            if (!string.IsNullOrEmpty(fromDateStr) || !string.IsNullOrEmpty(toDateStr))
            {
                // ファイル分類と日時指定取得用URIを生成
                command = string.Format(URI_WVDATA_EXFILELIST_DATE, typeStr, fromDateStr, toDateStr);
            }
            else
            {
                // ファイル分類取得用URIを生成
                command = string.Format(URI_WVDATA_EXFILELIST, typeStr);
            }
            
            return command;
        }
    }
}
