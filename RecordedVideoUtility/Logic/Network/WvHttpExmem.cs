/*
 * Drives a device's session-based external-memory CGI over HTTP. Open parses a session id from its
 * reply into sessionId, and every later request URI carries that id in its s parameter. Each
 * operation builds a CommandData and passes it to DoConnect. DoConnect serializes requests under
 * lockObject, connects through the base HttpProtocol, reads text or bytes as readTypeMapping says,
 * and disconnects in a finally block. Text replies are read line by line through
 * ExmemResponce.GetCode, and the result= code becomes an ErrorCode, a bool or a WebException.
 * Close clears sessionId; after that Unlock returns true without a request, and Ack and
 * CheckSession return false.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Threading;

using Selnevel.Common.NetWork;

using Selnevel.RecordedVideoUtility.Logic.Util;

using System.ComponentModel;

namespace Selnevel.RecordedVideoUtility.Logic.Network
{
    internal class WvHttpExmem : HttpProtocol
    {
        #region Constants
        /// <summary>
        /// Exmem操作用のエラーコード
        /// </summary>
        public enum ErrorCode
        {
            /// <summary>
            /// CODE_NORMAL is 0, so when GetFileList casts a raw result code of 0 to this enum, it
            /// also reads as CODE_NORMAL.
            /// </summary>
            CODE_NORMAL = 0,
            CODE_ERROR_101 = 101,      //W-HTTP PRRTCL ERROR
            CODE_ERROR_102 = 102,      //W-HTTP VER ERROR 
            CODE_ERROR_103 = 103,      //W-HTTP HEADER ERROR 
            CODE_ERROR_104 = 104,      //W-HTTP NONCE ERROR 
            CODE_ERROR_201 = 201,      //EXMEM/CGI EX MEM LOCKED 
            CODE_ERROR_202 = 202,      //EXMEM/CGI EX MEM FULL 
            CODE_ERROR_203 = 203,      //EXMEM/CGI EX MEM NO CONTENTS 
            CODE_ERROR_204 = 204,      //EXMEM/CGI EX MEM NOT LOCKED
            CODE_ERROR_205 = 205,      //EXMEM/CGI EX MEM ACCESS ERROR
            CODE_ERROR_301 = 301,      //自アプリ独自の定義
            CODE_ERROR_400 = 400,      //WVHTTPのレスポンスの解析失敗、つなぎ直し
            CODE_ERROR_401 = 401,      //Session wrong
            CODE_ERROR_403 = 403,      // ページにアクセスする権限がありません（CAM-HC1のユーザーズマニュアル参照）
            CODE_ERROR_407 = 407,      // プロキシ認証が必要
            CODE_ERROR_501 = 501      // 他クライアントに占有中（WVHTTPが終了しなかった場合 のみ表示する。）
        }

        /// <summary>
        /// DoConnect reads this value only to look it up in readTypeMapping, so it decides whether
        /// the reply is read as text or bytes. Ack, GetFileList and CheckSession tag their requests
        /// as LOCK and therefore get text replies.
        /// </summary>
        private enum ConnectionType
        {
            OPEN,
            CLOSE,
            LOCK,
            UNLOCK,
            ENUM,
            DATA,
            DELETE
        }
        #endregion


        /// <summary>
        /// WVHTTP_EXMEM_RESULT 構造体
        /// </summary>
        private class ExmemResponce
        {
            /// <summary>
            /// レスポンスのプレフィックス
            /// </summary>
            private const string RESULT_PREFIX = "result=";

            /// <summary>
            /// 非定義
            /// </summary>
            public const int CODE_NONE = 0;

            /// <summary>
            /// 正常終了
            /// </summary>
            public const int CODE_NORMAL = 100;

            /// <summary>
            /// ロック中
            /// </summary>
            public const int CODE_LOCKED = 201;

            /// <summary>
            /// SDカード挿入されていない
            /// </summary>
            public const int CODE_NOTINSERT_SDCARD = 304;

            /// <summary>
            /// 書き込み禁止SDカード
            /// </summary>
            public const int CODE_WRITE_PROTECTED = 308;

            /// <summary>
            /// SDカードマウントされていない
            /// </summary>
            public const int CODE_NOTMOUNT_SDCARD = 310;

            /// <summary>
            ///  スナップショット 取得失敗 0x80070000(未マウント：デバイス未接続)
            /// </summary>
            public const int CODE_GET_JPEG_ERROR = 321;

            /// <summary>
            /// 空の画像
            /// </summary>
            public const int CODE_EMPTY_JPEG_IMAGE = 410;

            /// <summary>
            /// コードを取得する
            /// </summary>
            /// <param name="line">レスポンス一行</param>
            /// <returns>取得した数値</returns>
            public static int GetCode(string line)
            {
                // Only lines that begin with the result= prefix carry a code; a null or empty
                // line, or any other line, yields CODE_NONE (0).
                if (string.IsNullOrEmpty(line) || !line.StartsWith(RESULT_PREFIX))
                {
                    return CODE_NONE;
                }

                var codeStr = line.Substring(RESULT_PREFIX.Length);
                int code;
                try
                {
                    // int.Parse accepts surrounding whitespace, so "result=100\r" from a CRLF
                    // reply split on '\n' gives 100. "result=1x" throws, and the catch turns it
                    // into CODE_NONE.
                    code = int.Parse(codeStr);
                }
                catch
                {
                    code = CODE_NONE;
                }

                return code;
            }
        }

        private enum ResponseReadType
        {
            BINARY,
            STRING
        }

        /// <summary>
        /// Carries one request into DoConnect and its reply back out. ResponseResult stays null
        /// when no connection is made, holds a string after a text read and holds the byte array
        /// after a JPEG read.
        /// </summary>
        private class CommandData
        {
            public ConnectionType Type { get; set; }

            public string ConnetionString { get; set; }

            public RequestSettings RequestSettings { get; set; }

            public object ResponseResult { get; set; }

            public CommandData(ConnectionType type, string connectionString, RequestSettings reqSettings)
            {
                Type = type;
                ConnetionString = connectionString;
                RequestSettings = reqSettings;
            }
        }

        private const string CONTENT_TYPE_TEXT = "text/plain";

        /// <summary>
        /// Every ConnectionType has an entry, so the lookup in DoConnect cannot miss. Only DATA is
        /// read as binary, and even then DoConnect falls back to text when the reply is not a JPEG.
        /// </summary>
        private static readonly Dictionary<ConnectionType, ResponseReadType> readTypeMapping =
            new Dictionary<ConnectionType, ResponseReadType>()
            {
                { ConnectionType.OPEN, ResponseReadType.STRING },
                { ConnectionType.CLOSE, ResponseReadType.STRING },
                { ConnectionType.LOCK, ResponseReadType.STRING },
                { ConnectionType.UNLOCK, ResponseReadType.STRING },
                { ConnectionType.ENUM, ResponseReadType.STRING },
                { ConnectionType.DATA, ResponseReadType.BINARY },
                { ConnectionType.DELETE, ResponseReadType.STRING }
            };

        /// <summary>
        /// The open request carries no session. The other templates take the session id through
        /// string.Format into s={0}, except the data template, which takes the image id first and
        /// the session second.
        /// </summary>
        private const string URI_WVHTTP_OPEN_SESSION = "-wvhttp-01-/open.cgi?priority=5&v=null";
        private const string URI_WVHTTP_CLOSE_SESSION = "-wvhttp-01-/close.cgi?s={0}";
        private const string URI_WVHTTP_EXMEM_LOCK = "-wvhttp-01-/exmem.cgi?command=lock&timeout=60&s={0}";
        private const string URI_WVHTTP_EXMEM_UNLOCK = "-wvhttp-01-/exmem.cgi?command=unlock&s={0}";
        private const string URI_WVHTTP_EXMEM_ENUM = "-wvhttp-01-/exmem.cgi?command=enum&s={0}";
        private const string URI_WVHTTP_EXMEM_ACK = "-wvhttp-01-/exmem.cgi?command=ack&s={0}";
        private const string URI_WVHTTP_EXMEM_DATA = "-wvhttp-01-/exmem.cgi?command=data&iid={0}&s={1}";
        private const string URI_WVHTTP_EXMEM_RPDEL = "-wvhttp-01-/exmem.cgi?command=rpdel&type=date";
        private const string URI_WVHTTP_SESSION = "-wvhttp-01-/session.cgi?&s={0}";

        /// <summary>
        /// リクエスト設定
        /// </summary>
        private RequestSettings requestSettings = new RequestSettings();

        /// <summary>
        /// セッションID
        /// </summary>
        private string sessionId = string.Empty;

        /// <summary>
        /// Held for the whole connect, read and disconnect sequence in DoConnect, so requests from
        /// different threads on the same instance run one at a time.
        /// </summary>
        private readonly object lockObject = new object();

        #region Constructor
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="connectData">接続データ</param>
        public WvHttpExmem(ConnectionData connectData)
            : base(connectData)
        {
            backgroundWorker = new BackgroundWorker();

            // 初期化
            requestSettings.KeepAlive = true;
            // These values are set once here, and the same object is passed to every CommandData,
            // so changing them affects all requests of this instance.
            requestSettings.ConnectTimeout = CameraCommunicator.CONNECT_TIMEOUT;    // デフォルトブラウザと同じ
            requestSettings.ReadTimeout = 300000;
            requestSettings.WriteTimeout = 300000;
        }
        #endregion

        #region Public Method

        /// <summary>
        /// セッションを確立する
        /// </summary>
        /// <returns>実行結果</returns>
        public bool Open()
        {
            CommandData command = new CommandData(ConnectionType.OPEN, URI_WVHTTP_OPEN_SESSION, requestSettings);
            try
            {
                // Any exception from DoConnect is rethrown, so the parse below runs only after a
                // completed request.
                DoConnect(ref command);
            }
            catch (Exception ex)
            {
                throw ex;
            }

            // 応答からセッションIDを取得
            var match = Regex.Match(command.ResponseResult as string, "s:=(.+)");
            if (match.Success)
            {
                sessionId = match.Groups[1].Value;
            }
            // Without a match, sessionId keeps its previous value, so Open reports success
            // whenever an id from an earlier session is still stored.
            return !string.IsNullOrEmpty(sessionId);
        }

        /// <summary>
        /// セッションを閉じる
        /// </summary>
        /// <returns>実行結果</returns>
        public bool Close()
        {
            // Errors from the close request are swallowed: the local id is cleared and true is
            // returned either way.
            var stringOption = string.Format(URI_WVHTTP_CLOSE_SESSION, sessionId);
            var command = new CommandData(ConnectionType.CLOSE, stringOption, requestSettings);
            try
            {
                DoConnect(ref command);
            }
            catch (Exception ex)
            {
            }

            sessionId = string.Empty;
            return true;
        }

        /// <summary>
        /// Exmemをロックする
        /// </summary>
        /// <returns>実行結果</returns>
        public ErrorCode Lock()
        {
            var stringOption = string.Format(URI_WVHTTP_EXMEM_LOCK, sessionId);
            var command = new CommandData(ConnectionType.LOCK, stringOption, requestSettings);
            try
            {
                DoConnect(ref command);
                var result = command.ResponseResult as string;

                // レスポンスを解析
                var lines = result.Split('\n');
                foreach (string line in lines)
                {
                    var code = ExmemResponce.GetCode(line);
                    if (code == ExmemResponce.CODE_NORMAL)
                    {
                        return ErrorCode.CODE_NORMAL;
                    }
                    if (code == ExmemResponce.CODE_LOCKED)
                    {
                        // A locked reply (201) is reported as CODE_ERROR_204.
                        return ErrorCode.CODE_ERROR_204;
                    }
                }
            }
            catch (WebException exws)
            {
                if (exws.Response is HttpWebResponse)
                {
                    HttpStatusCode statusCode = ((HttpWebResponse)exws.Response).StatusCode;
                    if (statusCode == HttpStatusCode.OK
                        && exws.Message.StartsWith("Livescope-Status:")
                        && exws.Message.Length >= 20)
                    {
                        // The status prefix checked above is 17 characters long, and the length
                        // test guarantees three more, so this takes the three status digits. 501
                        // and 508 both map to CODE_ERROR_501; any other value falls through to
                        // CODE_ERROR_400.
                        string subCode = exws.Message.Substring(17, 3);
                        switch (subCode)
                        {
                            case "501":
                            case "508":
                                return ErrorCode.CODE_ERROR_501;

                            default:break;
                        }
                    }
                    else if (statusCode == HttpStatusCode.Unauthorized
                        || statusCode == HttpStatusCode.ProxyAuthenticationRequired)
                    {
                        // Authentication failures (401, 407) are rethrown for the caller. Every
                        // other web error, including one without an HttpWebResponse, becomes
                        // CODE_ERROR_400.
                        throw exws;
                    }
                }
                return ErrorCode.CODE_ERROR_400;
            }
            catch (Exception ex)
            {
            }
            // Reached when no line had a deciding code, or when a non-web exception occurred, such
            // as a null reply making Split throw.
            return ErrorCode.CODE_ERROR_205;
        }

        /// <summary>
        /// Exmemをアンロックする
        /// </summary>
        /// <returns>実行結果</returns>
        public bool Unlock()
        {
            // Without a session there is nothing to unlock, so success is returned with no
            // request. A failed unlock request is also reported as true.
            if (string.IsNullOrEmpty(sessionId))
            {
                return true;
            }

            var stringOption = string.Format(URI_WVHTTP_EXMEM_UNLOCK, sessionId);
            var command = new CommandData(ConnectionType.UNLOCK, stringOption, requestSettings);
            try
            {
                DoConnect(ref command);
            }
            catch (Exception ex)
            {
            }

            return true;
        }

        /// <summary>
        /// ACK関数
        /// </summary>
        /// <returns>実行結果</returns>
        public bool Ack()
        {
            // Ack needs an open session; without one it returns false and sends nothing.
            if (string.IsNullOrEmpty(sessionId))
            {
                return false;
            }

            var uri = string.Format(URI_WVHTTP_EXMEM_ACK, sessionId);
            var command = new CommandData(ConnectionType.LOCK, uri, requestSettings);
            try
            {
                DoConnect(ref command);
            }
            catch (Exception ex)
            {
            }
            // A failed or swallowed request leaves ResponseResult null.
            if (command.ResponseResult == null)
            {
                return false;
            }

            // レスポンスを解析
            var result = command.ResponseResult as string;
            var lines = result.Split('\n');
            // Returns true as soon as any line carries result=100, otherwise false.
            foreach (string line in lines)
            {
                var ret = ExmemResponce.GetCode(line);
                if (ret == ExmemResponce.CODE_NORMAL)
                {
                    return true;
                }
            }
            return false;
        }
        
        /// <summary>
        /// ファイル一覧を取得する
        /// </summary>
        /// <param name="timeUnitList">リスト</param>
        /// <returns>実行結果</returns>
        public ErrorCode GetFileList(ref List<TimeUnitObject> timeUnitList, BackgroundWorker worker)
        {
            // A null worker is rejected with CODE_ERROR_301 before any request is sent or any flag
            // is changed.
            if (worker == null)
            {
                return ErrorCode.CODE_ERROR_301;
            }
            var uri = string.Format(URI_WVHTTP_EXMEM_ENUM, sessionId);
            var command = new CommandData(ConnectionType.LOCK, uri, requestSettings);
            var lineCode = ExmemResponce.CODE_NONE;
            try
            {
                // SDに一度も記録が無い場合、以下の結果となる。（ファイルの所在が不明な為）
                // レスポンスは HTTPステータスコード：200 //TEL-1351
                //      Livescope - Exmem - Result:109
                //      result = 100
                //
                // レスポンス.Message は現在のところ以下の値が来ている。
                //      Livescope-Status:
                //      Livescope-Status:400    未施工（やってかもしれないけど、確証なし）
                //      Livescope-Status:501    他クライアントにより、ビジーである可能性が高い。
                ((App)Application.Current).StopSendingAck = true;
                // StopSendingAck is raised just before the enumerate request, and every exit from
                // the try block sets it back to false: the locked and no-card returns, the normal
                // path after parsing, and the catch.
                DoConnect(ref command);
                var result = command.ResponseResult as string;
                var lineList = new List<string>();

                // レスポンスを解析
                var lines = result.Split('\n');

                // Each line's code is checked in turn. On result=100, every line after the first
                // reply line is copied, whichever line held the code, and the loop stops once
                // something was copied. A reply of result=100 followed by two entries yields those
                // two entries, plus an empty string if the reply ends in a newline.
                foreach (string line in lines)
                {
                    lineCode = ExmemResponce.GetCode(line);
                    switch (lineCode)
                    {
                        case ExmemResponce.CODE_NORMAL:
                            for (int i = 1; i < lines.Length; i++)
                            {
                                lineList.Add(lines[i]);
                            }
                            break;
                        // Code 201 maps to CODE_ERROR_204, and a card that is not inserted or not
                        // mounted (304, 310) maps to CODE_ERROR_301.
                        case ExmemResponce.CODE_LOCKED:
                            ((App)Application.Current).StopSendingAck = false;
                            return ErrorCode.CODE_ERROR_204;
                        case ExmemResponce.CODE_NOTINSERT_SDCARD:
                        case ExmemResponce.CODE_NOTMOUNT_SDCARD:
                            ((App)Application.Current).StopSendingAck = false;
                            return ErrorCode.CODE_ERROR_301;
                        // Write-protected and empty-image codes do not stop the scan; the next
                        // line is examined.
                        case ExmemResponce.CODE_WRITE_PROTECTED:
                        case ExmemResponce.CODE_EMPTY_JPEG_IMAGE:
                            break;
                    }
                    if (lineList.Count > 0)
                    {
                        break;
                    }
                }

                ((App)Application.Current).StopSendingAck = false;

                // The offset is added in hours to each entry's stamp before grouping. An entry at
                // hour 23 with offset 9 lands in hour 08 of the following day, and that shifted
                // hour is what the key names.
                var gmtOffset = RiUtilityGlobal.Instance.IndexMng.GMTOffset;

                TimeUnitObject lastEntry = null;

                foreach (string line in lineList)
                {
                    // An entry line is two digits, an underscore, three digits, a space, a
                    // 14-digit year-to-second stamp, a space and one digit. Anything else,
                    // including empty lines, is skipped.
                    var reg = new Regex(@"^[0-9]{2}_[0-9]{3} [0-9]{14} [0-9]{1}$");
                    if (reg.IsMatch(line) == false)
                    {
                        continue;
                    }

                    // Characters 7–10 are the year, followed by two characters each for month,
                    // day, hour, minute and second up to character 20. An invalid value such as
                    // month 13 makes the constructor throw, and the catch rethrows it.
                    DateTime dtLocal = new DateTime(int.Parse(line.Substring(7, 4)),
                        int.Parse(line.Substring(11, 2)),
                        int.Parse(line.Substring(13, 2)),
                        int.Parse(line.Substring(15, 2)),
                        int.Parse(line.Substring(17, 2)),
                        int.Parse(line.Substring(19, 2)));
                    DateTime dt = dtLocal.AddHours(gmtOffset);
                    // The key is the shifted hour as yyyyMMddHH followed by the line's final digit
                    // (character 22). The same digit is parsed below as summerTimeOffset.
                    var key = dt.ToString("yyyyMMddHH") + line.Substring(22, 1);

                    // Consecutive entries of the same key reuse lastEntry without searching the
                    // list.
                    if (lastEntry != null
                        && lastEntry.CompareTo(key) == 0)
                    {
                        // The image info gets characters 0–5 as its id and the unshifted stamp in
                        // characters 7–20.
                        var jpegImage = new JpegImageInfo(line.Substring(0, 6), line.Substring(7, 14));
                        lastEntry.AddImageInfo(jpegImage);
                        continue;
                    }
                    var tuimg = new JpegImageInfo(line.Substring(0, 6), line.Substring(7, 14));
                    lastEntry = null;
                    // For any other key, the list is searched linearly for an existing item.
                    foreach (var tu in timeUnitList)
                    {
                        if (tu.CompareTo(key) == 0)
                        {
                            lastEntry = tu;
                            break;
                        }
                    }

                    if (lastEntry == null)
                    {
                        // Once cancellation is requested, no new items are created. Entries for
                        // keys not yet listed are dropped, while entries for existing items are
                        // still added.
                        if (worker.CancellationPending)
                        {
                            continue;
                        }
                        int summerTimeOffset = 0;
                        int.TryParse(line.Substring(22, 1), out summerTimeOffset);
                        lastEntry = new TimeUnitObject(dt.ToString("yyyyMMddHH"), summerTimeOffset);
                        
                        // リストの末尾（=最新の時刻）から走査
                        int i = timeUnitList.Count;
                        // Scanning back from the end finds the last item whose key sorts before
                        // the new one, and inserting at i places the new item right after it, so
                        // an ascending list stays ascending. With keys A, B, D and new C: D is not
                        // smaller, B is, so i is 2 and the list becomes A, B, C, D. An empty list
                        // gives i = 0.
                        for (; i > 0; i--)
                        {
                            TimeUnitObject tu = timeUnitList[i - 1];
                            if (tu.CompareTo(key) < 0)
                            {
                                break;
                            }
                        }

                        // 見つかったインデックスの次（=itemTimeのまさにあるべき場所）
                        // に挿入する
                        timeUnitList.Insert(i, lastEntry);
                    }
                    // Whether new or found, the item receives this entry's image info.
                    lastEntry.AddImageInfo(tuimg);
                }
            }
            catch (Exception ex)
            {
                ((App)Application.Current).StopSendingAck = false;
                throw ex;
            }
            // The result reflects the code of the last line examined. A code of 100 gives
            // CODE_NORMAL; any other value is cast straight to ErrorCode, so 0 from a non-result
            // line also reads as CODE_NORMAL, and 308 or 410 come back as unnamed values.
            return lineCode == ExmemResponce.CODE_NORMAL ? ErrorCode.CODE_NORMAL : (ErrorCode)lineCode;
        }

        /// <summary>
        /// ファイルを取得する
        /// </summary>
        /// <param name="imageId">対象IMG ID</param>
        /// <param name="dstPath">出力先(Dir)</param>
        /// <returns>実行結果</returns>
        public bool GetFile(string imageId, string dstPath)
        {

            // Requests the image by id as binary. A non-JPEG reply comes back as text, with
            // DoConnect returning false.
            var uri = string.Format(URI_WVHTTP_EXMEM_DATA, imageId, sessionId);
            var command = new CommandData(ConnectionType.DATA, uri, requestSettings);

            try
            {
                if (!DoConnect(ref command))
                {
                    // WVHTTPサーバーは HTTP通信とは異なり、レスポンスヘッダーでエラーとなった場合でも
                    // 実行結果を responseResult に返してくるので、
                    // command.responseResult を見てエラー判断する
                    string result = command.ResponseResult as string;
                    string[] lines = result.Split('\n');

                    // レスポンスを解析
                    if (lines.Length > 0)
                    {
                        // Only the first reply line is inspected. Codes 321 and 410 throw a
                        // not-found WebException and any other code a generic one, so a failed
                        // request never reaches the write below.
                        int lineCode = ExmemResponce.GetCode(lines[0]);
                        switch (lineCode)
                        {
                            case ExmemResponce.CODE_GET_JPEG_ERROR:     // スナップショット 取得失敗 0x80070000(未マウント：デバイス未接続)
                            case ExmemResponce.CODE_EMPTY_JPEG_IMAGE:   // 空の画像
                                throw new WebException("Exmem : File Not Found");
                            default:
                                throw new WebException("Exmem : Error Other");
                        }
                    }
                }

                long imageSize = 0;
                long dwordImageSize = 0;

                byte[] imageData = command.ResponseResult as byte[];

                // Get the size of the image to pick out the timestamp.
                int indexImageNameStart = dstPath.IndexOf("\\-");

                // if the string is in the save path and it isn't in the file name
                if ((indexImageNameStart > 0) && (dstPath.IndexOf(".jpg") > 0))
                {
                    // Bytes 18–21 are read big-endian as seconds since the Unix epoch; 00 00 01 00
                    // is 256 seconds. JpegUtil.ReadHeader reads the same layout.
                    int seekOffset = 18;
                    dwordImageSize = imageData[seekOffset++];
                    imageSize = (dwordImageSize << 24);
                    dwordImageSize = imageData[seekOffset++];
                    imageSize += (dwordImageSize << 16);
                    dwordImageSize = imageData[seekOffset++];
                    imageSize += (dwordImageSize << 8);

                    imageSize += imageData[seekOffset++];

                    DateTime dtStartPoint = new DateTime(1970, 1, 1, 0, 0, 0);
                    DateTime startTime = new DateTime(dtStartPoint.Ticks + imageSize * 10000000);

                    // After the four-byte read, seekOffset is 22, so skipping 18 lands on bytes
                    // 40–41, a big-endian millisecond count. In the example, 01 F4 adds 500 ms,
                    // giving 256.5 seconds past the epoch.
                    seekOffset += 18;
                    dwordImageSize = imageData[seekOffset++];
                    imageSize = (dwordImageSize << 8);
                    imageSize += imageData[seekOffset++];

                    // The formatted time goes right after the backslash, so a path ending in
                    // \-name.jpg becomes \<time>-name.jpg.
                    DateTime imageTime = new DateTime(startTime.Ticks + imageSize * 10000);

                    // Add the date to the filename
                    dstPath = dstPath.Insert(indexImageNameStart + 1,
                        imageTime.ToString(UtilFunction.GetResourceString("Format_Snapshot")));
                }
                // An existing file is truncated and overwritten, otherwise CreateNew makes it, and
                // the whole byte array is written in one call.
                using (FileStream fs = new FileStream(dstPath, File.Exists(dstPath) ? FileMode.Truncate : FileMode.CreateNew, FileAccess.Write))
                {
                    using (BinaryWriter bw = new BinaryWriter(fs))
                    {
                        // 一括で書き込みを行う。
                        bw.Write(imageData);
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            // Success means the file exists at the possibly renamed path after writing.
            return File.Exists(dstPath);
        }

        /// <summary>
        /// 画像を取得する
        /// </summary>
        /// <param name="imageId">対象画像</param>
        /// <param name="imageData">対象画像データ</param>
        /// <returns>実行結果</returns>
        public bool GetFile(string imageId, ref byte[] imageData)
        {
            var uri = string.Format(URI_WVHTTP_EXMEM_DATA, imageId, sessionId);
            var command = new CommandData(ConnectionType.DATA, uri, requestSettings);
            try
            {
                if (!DoConnect(ref command))
                {
                    // WVHTTPサーバーは HTTP通信とは異なり、レスポンスヘッダーでエラーとなった場合でも
                    // 実行結果を responseResult に返してくるので、
                    // command.responseResult を見てエラー判断する
                    string result = command.ResponseResult as string;
                    string[] lines = result.Split('\n');

                    // レスポンスを解析
                    if (lines.Length > 0)
                    {
                        int lineCode = ExmemResponce.GetCode(lines[0]);
                        switch (lineCode)
                        {
                            case ExmemResponce.CODE_GET_JPEG_ERROR:     // スナップショット 取得失敗 0x80070000(未マウント：デバイス未接続)
                            case ExmemResponce.CODE_EMPTY_JPEG_IMAGE:   // 空の画像
                                throw new WebException("Exmem : File Not Found");
                            default:
                                throw new WebException("Exmem : Error Other");
                        }
                    }
                }
                // imageData is replaced only after a JPEG reply, and every failure throws, so true
                // is returned only after a JPEG reply was read.
                imageData = command.ResponseResult as byte[];
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return true;
        }

        public bool DeleteImage(DateTime startTime,DateTime endTime)
        {
            string strStartTime, strEndTime;

            // Both bounds are sent as 14-digit year-to-second stamps joined by a colon in the date
            // parameter, with the session id appended.
            strStartTime = startTime.ToString("yyyyMMddHHmmss");
            strEndTime = endTime.ToString("yyyyMMddHHmmss");          

            // 一括削除 要求出力例
            //  get http://(Livescope IP)/-wvhttp-01-/exmem.cgi?command=rpdel&type=date  // 一括削除要求   "&date=19800101000000:20121119103350" 不要
            string uri = "-wvhttp-01-/exmem.cgi?command=rpdel&type=date&date=" + strStartTime + ":" + strEndTime
                        + "&s=" + sessionId;
            var command = new CommandData(ConnectionType.DELETE, uri, requestSettings);
            try
            {
                // Returns false only when no reply was stored.
                if (!DoConnect(ref command))
                {
                    return false;
                }
                // WVHTTPサーバーは HTTP通信とは異なり、レスポンスヘッダーでエラーとなった場合でも
                // 実行結果を responseResult に返してくるので、
                // command.responseResult を見てエラー判断する
                string result = command.ResponseResult as string;
                string[] lines = result.Split('\n');

                // レスポンスを解析
                if (lines.Length > 0 )
                {
                    int lineCode = ExmemResponce.GetCode(lines[0]);

                    // Only the first line decides: result=100 is success, and anything else throws
                    // a generic WebException.
                    if(lineCode == ExmemResponce.CODE_NORMAL)
                    {
                        return true;
                    }
                    throw new WebException("Exmem : Error Other");
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return false;
        }
        #endregion


        /// <summary>
        /// セッションの状態を確認する
        /// </summary>
        /// <returns></returns>
        public bool CheckSession()
        {
            if (string.IsNullOrEmpty(sessionId))
            {
                return false;
            }
            // The reply body is read but not examined, so true means only that the request
            // completed without an exception.
            var uri = string.Format(URI_WVHTTP_SESSION, sessionId);
            var command = new CommandData(ConnectionType.LOCK, uri, requestSettings);
            try
            {
                DoConnect(ref command);
            }
            catch (Exception ex)
            {
                if (ex is WebException && ((WebException)ex).Response is HttpWebResponse)
                {
                    // WVHTTPサーバから他クライアントにが占有中で接続できない場合
                    // HTTPステータスが200（OK）ステータスが501（Execute Precondition Failed）
                    // レスポンスは HTTPステータスコード：200
                    // Message:Livescope-Status:501
                    HttpStatusCode statusCode = ((HttpWebResponse)((WebException)ex).Response).StatusCode;
                    // A 200 status with a status-501 message means another client holds the
                    // device, and that case returns false. Every other failure is rethrown.
                    if (statusCode == HttpStatusCode.OK
                        && ((WebException)ex).Message.StartsWith("Livescope-Status:501"))
                    {
                        return false;
                    }
                }
                throw ex;
            }
            return true;
        }

        /// <summary>
        /// 接続を行う
        /// </summary>
        /// <param name="command">コマンド</param>
        /// <returns>実行結果</returns>
        private bool DoConnect(ref CommandData command)
        {
            // Chooses text or binary reading from the command type.
            var readType = readTypeMapping[command.Type];

            //SDカード上のファイル数が多い場合は、戻ってくるデータが膨大となり、CGIアクセスが帰ってこない場合がある。
            //データ取得中は、バックグラウンドで、ACKTOをコネクションに送信しているが、
            //どうしても読み込みタイミングは重なるので、読み込み処理でロックをかける。
            lock (lockObject)
            {
                try
                {
                     try
                    {
                        // A missing RequestSettings is replaced by defaults. If Connect returns
                        // false, nothing is stored and ResponseResult keeps its prior value, which
                        // is null for a fresh command.
                        if (Connect(command.ConnetionString, command.RequestSettings == null ? new RequestSettings() : command.RequestSettings))
                        {
                            switch (readType)
                            {
                                case ResponseReadType.STRING:
                                    command.ResponseResult = ReadAllString();
                                    break;
                                case ResponseReadType.BINARY:
                                    // A binary request whose reply content type is not exactly
                                    // image/jpeg is read as text instead and reported as false, so
                                    // callers can parse the result= line from it.
                                    if (httpWebResponse.ContentType != "image/jpeg")
                                    {
                                        command.ResponseResult = ReadAllString();
                                        

                                        return false;
                                    }
                                    command.ResponseResult = ReadAll();
                                    break;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        throw ex;
                    }
                }
                finally
                {
                    // Disconnect runs after every attempt, including the early return and
                    // exceptions, while the lock is still held.
                    Disconnect();
                }
            }
            // Returns true whenever some reply was stored.
            return command.ResponseResult != null;
        }
    }
}
