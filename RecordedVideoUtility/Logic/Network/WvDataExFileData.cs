/*
 * Downloads files from external media on the device through the -wvdata-/ExFileData command,
 * either synchronously into a file or byte array, or asynchronously on a BackgroundWorker. The
 * GetFile overloads send one ID and check the response Content-Type against the expected
 * extension. The path-based overload may also insert a timestamp read from the file bytes into the
 * destination name before writing; the overloads share a lock and report problems through
 * cameraCommunicationResult. StartGetData starts a background job whose worker reads either one
 * whole body or a multipart stream of JPEG parts, raising ExFileDataGetProgressChanged per file,
 * then ExFileDataGetCompleted or the base Cancelled or Except callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Selnevel.Common.NetWork;
using System.ComponentModel;
using System.Net;

using Selnevel.RecordedVideoUtility.Logic.Util;

namespace Selnevel.RecordedVideoUtility.Logic.Network
{
    /// <summary>
    /// 外部メディアのファイルデータを送受信する
    /// Name wdvataはlogical性を持っていないために、WvDataExFileData.cs のファイルにはLogicalは省略します。
    /// </summary>
    internal class WvDataExFileData : HttpProtocol
    {
        /// <summary>
        /// ID={0} receives the IDs joined with ':', for example A1:B2 for two IDs.
        /// </summary>
        private const string URI_WVDATA_EXFILEDATA = "-wvdata-/ExFileData?ID={0}";
        /// <summary>
        /// date={1}:{2} receives two 14-digit yyyyMMddHHmmss stamps; an unset bound becomes empty
        /// text on its side of the colon.
        /// </summary>
        private const string URI_WVDATA_EXFILEDATA_DATE = "-wvdata-/ExFileData?type={0}&date={1}:{2}";

        /// <summary>
        /// Compared against whole part-header lines in the multipart loop, so the line must match
        /// exactly, including spacing and case.
        /// </summary>
        private const string CONTENT_TYPE_IMAGE = "Content-Type: image/jpeg";

        private const int RESPONSE_BAD_REQUEST = 400;
        private const int RESPONSE_NOT_FOUND = 404;
        private const int RESPONSE_ERROR = 500;
        private const int RESPONSE_DONE_COMMAND = 503;

        /// <summary>
        /// 外部メディアのファイル取得中のイベント
        /// </summary>
        /// <param name="id">ファイルID</param>
        /// <param name="data">ファイルデータ</param>
        public delegate void ExFileDataGetProgressChangedDelegate(string id, byte[] data);
        /// <summary>
        /// Invoked directly from the worker thread, not through ReportProgress, so handlers run off
        /// the thread that started the job; in the multipart case the id argument is always empty.
        /// </summary>
        public ExFileDataGetProgressChangedDelegate ExFileDataGetProgressChanged;

        /// <summary>
        /// 外部メディアのファイル取得完了のイベント
        /// </summary>
        public delegate void ExFileDataGetCompletedDelegate();
        /// <summary>
        /// Raised only when the job ended without cancellation or error, including when no request
        /// was sent because no command could be built.
        /// </summary>
        public ExFileDataGetCompletedDelegate ExFileDataGetCompleted;

        /// <summary>
        /// 通信エラーの結果
        /// </summary>
        public CameraCommunicator.CameraCommunicationResult cameraCommunicationResult
        {
            // Reset to ConnectingFailed at the start of each ID-based GetFile call and changed
            // only to FileTypeChange by the checks there; the background worker does not set it.
            get;
            private set;
        }

        /// <summary>
        /// リクエスト設定
        /// </summary>
        private RequestSettings requestSettings = new RequestSettings();

        /// <summary>
        /// ロック用オブジェクト
        /// </summary>
        private readonly object lockObject = new object();

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public WvDataExFileData(ConnectionData connectData)
            : base(connectData)
        {
            // BackgroundWorkerのコンストラクタにバックグラウンドで行う処理を行います宣言する必要があります。
            backgroundWorker = new BackgroundWorker();
            // Handlers are wired once here, so every StartGetData run uses ExFileDataGetWorker and
            // ExFileDataGetWorkerCompleted.
            backgroundWorker.DoWork += new DoWorkEventHandler(ExFileDataGetWorker);
            backgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(ExFileDataGetWorkerCompleted);

            // One RequestSettings instance serves every request of this object, synchronous and
            // background alike.
            requestSettings.ConnectTimeout = CameraCommunicator.CONNECT_TIMEOUT;
            requestSettings.ReadTimeout = 300000;
            requestSettings.WriteTimeout = 300000;
        }

        /// <summary>
        /// ファイル一覧を取得
        /// </summary>
        /// <param name="idList">取得したいファイルIDのリスト</param>
        public void StartGetData(List<string> idList)
        {
            // A second start while a job is running is dropped silently, and no event is raised
            // for it.
            if (backgroundWorker.IsBusy)
            {
                return;
            }

            backgroundWorker.WorkerSupportsCancellation = true;
            backgroundWorker.WorkerReportsProgress = true;
            ExFileDataParameter parameter = new ExFileDataParameter(idList);
            // The parameter is wrapped in an object array, which ExFileDataGetWorker unpacks from
            // index 0.
            backgroundWorker.RunWorkerAsync(new object[] { parameter });
        }

        /// <summary>
        /// ファイル一覧を取得
        /// </summary>
        /// <param name="type">取得するファイルタイプ</param>
        public void StartGetData(ExFileType type, DateTime fromDate, DateTime toDate)
        {
            if (backgroundWorker.IsBusy)
            {
                return;
            }

            backgroundWorker.WorkerSupportsCancellation = true;
            backgroundWorker.WorkerReportsProgress = true;
            // With this overload idList is null, so the worker sends the type/date command and
            // takes the single-body branch.
            ExFileDataParameter parameter = new ExFileDataParameter(type, fromDate, toDate);
            backgroundWorker.RunWorkerAsync(new object[] { parameter });
        }

        /// <summary>
        /// ファイル一覧を取得を中止する
        /// </summary>
        public void CancelGetData()
        {
            // CancelAsync only sets CancellationPending; the worker checks it after each multipart
            // part and in its catch block.
            backgroundWorker.CancelAsync(); 
        }

        /// <summary>
        /// ファイルを取得する
        /// </summary>
        /// <param name="imageId">ファイルのID</param>
        /// <param name="dstPath">ファイルの置き場所</param>
        /// <returns>取得成功ならtrue　それ以外はfalse</returns>
        public bool GetFile(string imageId, string dstPath)
        {
            byte[] imageData = null;

            // The downloaded bytes are discarded once they have been written to dstPath.
            return GetFile(imageId, dstPath, ref imageData);
        }

        /// <summary>
        /// ファイルを取得する
        /// </summary>
        /// <param name="imageId">ファイルのID</param>
        /// <param name="dstPath">ファイルの置き場所</param>
        /// <param name="imageData">取得したファイルデータ</param>
        /// <returns>取得成功ならtrue　それ以外はfalse</returns>
        /// <remarks>ロックを行う</remarks>
        public bool GetFile(string imageId, string dstPath, ref byte[] imageData)
        {
            // Serializes the two ID-based GetFile overloads on this instance, which share the
            // connection and cameraCommunicationResult.
            lock (lockObject)
            {
                // A one-element list makes GetCommandString build ID= followed by imageId alone.
                ExFileDataParameter param = new ExFileDataParameter(new List<string> { imageId });
                cameraCommunicationResult = CameraCommunicator.CameraCommunicationResult.ConnectingFailed;

                try
                {
                    // コマンドの送信

                    string command = GetCommandString(param);

                    // Connect is skipped when no command could be built; either failure takes the
                    // else branch below, returning false with ConnectingFailed left in place.
                    if (!(string.IsNullOrEmpty(command)) && Connect(command, requestSettings))
                    {

                        // Format チェック
                        string conttype = GetResponseHeader("Content-Type");

                        // dstPath must contain .jpg for image/jpeg or .mov for
                        // application/octet-stream; otherwise nothing is written, though the
                        // finally block still disconnects.
                        if (!FileTypeCheck(conttype, dstPath))
                        {
                            cameraCommunicationResult = CameraCommunicator.CameraCommunicationResult.FileTypeChange;
                            return false;
                        }

                        ////////////////////////////
                        // ファイル名に日時を付加
                        ////////////////////////////
                        long length = 0;
                        long bytedata = 0;
                        // The whole body is read into memory first, because the timestamp scan
                        // below needs random access to the bytes.
                        imageData = ReadAll();

                        // The timestamp goes right after a backslash that is followed by '-'; with
                        // no such pair, or with it at the start of the string, the path is used as
                        // given. Example: C:\out\-01.mov becomes C:\out\<stamp>-01.mov.
                        int index = dstPath.IndexOf("\\-");
                        if ( 0 < index && dstPath.IndexOf(".mov") > 0 && imageData != null )
                        {
                            uint charM = (uint)'m';
                            uint charD = (uint)'d';
                            uint charH = (uint)'h';
                            // The bound keeps all 16 bytes from i to i+15 in range: 4 tag bytes, 8
                            // skipped bytes and the 4 bytes read.
                            for ( int i = 0; i + 15 < imageData.Length; i++ )
                            {
                                // Matches the ASCII bytes mdhd; only the first match is used, and
                                // if none is found the name is left unchanged.
                                if ( imageData[ i ] == charM && imageData[ i + 1 ] == charD && imageData[ i + 2 ] == charH && imageData[ i + 3 ] == charD )
                                {
                                    // After the 4 tag bytes, 8 more are skipped, so the value is
                                    // read starting 12 bytes past the start of the tag.
                                    i += 4;
                                    i += 8;
                                    DateTime basedate = new DateTime(1904, 1, 1, 0, 0, 0);
                                    // Assembles a big-endian unsigned 32-bit value; for example,
                                    // bytes 00 00 01 00 give 256.
                                    length = (long)imageData[ i++ ];
                                    bytedata = length << 24;
                                    length = (long)imageData[ i++ ];
                                    bytedata += length << 16;
                                    length = (long)imageData[ i++ ];
                                    bytedata += length << 8;
                                    bytedata += (long)imageData[ i ];
                                    // The value is whole seconds and one second is 10,000,000
                                    // ticks, so 256 adds 256 seconds to basedate.
                                    DateTime datetime = new DateTime(basedate.Ticks + bytedata * 10000000L);
                                    dstPath = dstPath.Insert(index + 1, datetime.ToString(UtilFunction.GetResourceString("Format_Snapshot")));
                                    break;
                                }
                            }
                        }
                        else if ( 0 < index && dstPath.IndexOf(".jpg") > 0 && imageData != null && imageData.Length > 41 )
                        {
                            // JPEG paths need more than 41 bytes because the reads touch indexes
                            // 18 to 21 and 40 to 41.
                            int i = 18;
                            length = (long)imageData[ i++ ];
                            bytedata = length << 24;
                            length = (long)imageData[ i++ ];
                            bytedata += length << 16;
                            length = (long)imageData[ i++ ];
                            bytedata += length << 8;
                            bytedata += (long)imageData[ i++ ];
                            // Bytes 18 to 21 form a big-endian count of seconds added to this base
                            // date.
                            DateTime basedate = new DateTime(1970, 1, 1, 0, 0, 0);
                            DateTime basedatetime = new DateTime(basedate.Ticks + bytedata * 10000000L);
                            // i is 22 after the four reads, so skipping 18 lands on index 40.
                            i += 18;
                            length = (long)imageData[ i++ ];
                            bytedata = length << 8;
                            bytedata += (long)imageData[ i++ ];
                            // Bytes 40 and 41 form a big-endian 16-bit count of milliseconds at
                            // 10,000 ticks each; bytes 01 F4 add 500 ms.
                            DateTime datetime = new DateTime(basedatetime.Ticks + bytedata * 10000L);
                            dstPath = dstPath.Insert(index + 1, datetime.ToString(UtilFunction.GetResourceString("Format_Snapshot")));
                        }

                        // An existing file is truncated and overwritten; when a timestamp was
                        // inserted, this is the renamed path.
                        using (FileStream fs = new FileStream(dstPath,
                            (File.Exists(dstPath) ? FileMode.Truncate : FileMode.Create),
                            FileAccess.Write))
                        {
                            using (BinaryWriter bw = new BinaryWriter(fs))
                            {
                                bw.Write(imageData);
                            }
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
                catch (Exception ex)
                {
                    throw ex;
                }
                finally
                {
                    Disconnect();
                }
            }
            // Checks the possibly renamed dstPath, so success means that file exists after
            // writing.
            return File.Exists(dstPath);
        }

        /// <summary>
        /// ファイルを取得する
        /// </summary>
        /// <param name="codecType">動画の圧縮形式</param>
        /// <param name="imageId">ファイルのID</param>
        /// <param name="imageData">取得したファイルデータ</param>
        /// <returns>取得成功ならtrue　それ以外はfalse</returns>
        public bool GetFile(Data.BaseMovieData.CodecType codecType, string imageId, ref byte[] imageData)
        {
            lock (lockObject)
            {
                ExFileDataParameter param = new ExFileDataParameter(new List<string> { imageId });
                cameraCommunicationResult = CameraCommunicator.CameraCommunicationResult.ConnectingFailed;

                try
                {
                    // コマンドの送信

                    string command = GetCommandString(param);

                    if (!(string.IsNullOrEmpty(command)) && Connect(command, requestSettings))
                    {
                        // Only the extension text goes to FileTypeCheck here, since this overload
                        // has no destination path.
                        string linkedFleType = codecType == Data.BaseMovieData.CodecType.JPEG ? ".jpg" : ".mov"; 

                        // ファイルタイプをチェック
                        string conttype = GetResponseHeader("Content-Type"); 
                        
                        if (!FileTypeCheck(conttype, linkedFleType))
                        {
                            cameraCommunicationResult = CameraCommunicator.CameraCommunicationResult.FileTypeChange;
                            return false;
                        }

                        // バイナリを取得
                        imageData = ReadAll();

                        // An empty or missing body is reported as FileTypeChange, the same result
                        // as a Content-Type mismatch.
                        if (imageData == null || imageData.Length == 0)
                        {
                            cameraCommunicationResult = CameraCommunicator.CameraCommunicationResult.FileTypeChange;
                            return false;
                        }

                        return true;
                    }
                }
                catch (Exception ex)
                {
                    throw ex;
                }
                finally
                {
                    Disconnect();
                }

                // Reached when no command could be built or Connect failed, leaving
                // ConnectingFailed.
                return false;
            }
        }

        /// <summary>
        /// ファイルタイプが一致するかを返す
        /// </summary>
        /// <param name="contentType">Content-Type</param>
        /// <param name="dstPath">ファイル格納先</param>
        /// <returns>true：一致、false：不一致</returns>
        private bool FileTypeCheck(string contentType, string dstPath)
        {
            // 写真は.jpgでMOVIEは.mov

            if (contentType.Equals("image/jpeg") && dstPath.IndexOf(".jpg") >= 0)
            {
                return true;
            }

            // Extensions are matched as substrings anywhere in dstPath rather than at its end, and
            // the Content-Type must equal one of the two texts exactly, so a value carrying
            // parameters fails both checks.
            if (contentType.Equals("application/octet-stream") && dstPath.IndexOf(".mov") >= 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// 外部メディアのファイルリストを取得
        /// </summary>
        /// <param name="sender">送信元オブジェクト</param>
        /// <param name="args">パラメータ</param>
        private void ExFileDataGetWorker(object sender, DoWorkEventArgs args)
        {
            object[] arguments = args.Argument as object[];
            ExFileDataParameter parameter = (ExFileDataParameter)arguments[0];
            BackgroundWorker worker = sender as BackgroundWorker;

            try
            {
                // コマンドの送信

                string command = GetCommandString(parameter);

                if (!(string.IsNullOrEmpty(command)) && Connect(command, requestSettings))
                {
                    // レスポンスの受け取り
                    bool retry = true;
                    string line = string.Empty;
                    string contentType = string.Empty;
                    string contentLength = string.Empty;
                    // Two or more IDs select the multipart branch; a single ID or a type/date
                    // query, where idList is null and the count is 0, reads one whole body.
                    int cnt = parameter.idList != null ? parameter.idList.Count() : 0;
                    int imageListCnt = 0;

                    while (true)
                    {
                        // ファイルが１つのときは１回ループ、ストリームを全て読み切るので
                        // ファイルが複数のときはバウンダリの数でループ
                        if (1 < cnt)
                        {
                            line = ReadLine();
                            // A line that does not start with --boundary, or starts with it but is
                            // neither --boundary nor --boundary--, ends the loop with retry still
                            // true, which becomes a WebException below.
                            if (line.StartsWith("--boundary"))
                            {
                                if (line.CompareTo("--boundary--") == 0)
                                {
                                    // The closing boundary is the only clean exit from the
                                    // multipart loop.
                                    retry = false;
                                    break;
                                }
                                else if (line.CompareTo("--boundary") != 0)
                                {
                                    break;
                                }
                                contentType = ReadLine();
                                // Each part must carry exactly Content-Type: image/jpeg, then a
                                // Content-Length line, then one blank line before its bytes.
                                if (contentType.CompareTo(CONTENT_TYPE_IMAGE) != 0)
                                {
                                    break;
                                }
                                contentLength = ReadLine();
                                int length = GetImageSizeByContentLength(contentLength);
                                if (length <= 0)
                                {
                                    break;
                                }

                                // 空白取得
                                ReadLine();

                                // ファイルのbyte取得
                                byte[] data = ReadByte(length);
                                // A null from ReadByte ends the loop as a read error.
                                if (data == null)
                                {
                                    break;
                                }

                                if (ExFileDataGetProgressChanged != null)
                                {
                                    // Parts carry no ID here, so handlers receive an empty id for
                                    // every part.
                                    ExFileDataGetProgressChanged("", data);
                                }
                                imageListCnt++;
                            }
                            else
                            {
                                break;
                            }
                        }
                        else
                        {
                            // バウンダリを取得しない
                            byte[] data = ReadAll();
                            if (ExFileDataGetProgressChanged != null)
                            {
                                string id = "";
                                // For a type/date query idList is null and the id passed is empty.
                                if (parameter.idList != null)
                                {
                                    id = parameter.idList[0];
                                }

                                ExFileDataGetProgressChanged(id, data);
                            }

                            retry = false;
                            break;
                        }

                        // Cancellation is checked only after a part has been delivered, never
                        // during a single-body read.
                        if (backgroundWorker.CancellationPending)
                        {
                            // キャンセル発生
                            retry = false;
                            args.Cancel = true;
                            break;
                        }

                        // Consumes the line break that follows each part's bytes before the next
                        // boundary line is read.
                        ReadLine(); // 改行取得
                    }

                    // バックグランドワーカーからキャンセルが受けつけられていない場合に
                    // リトライが必要な場合は、例外を発生
                    if (retry && !worker.CancellationPending)
                    {
                        // Thrown when the multipart loop ended early; it reaches
                        // RunWorkerCompleted as args.Error.
                        throw new WebException("exfiledata read error", WebExceptionStatus.ReceiveFailure);
                    }
                    
                }
            }
            catch (Exception ex)
            {
                // Any exception, including the WebException above, counts as a cancellation when
                // CancelAsync was called; otherwise it is rethrown and delivered as args.Error.
                if (backgroundWorker.CancellationPending)
                {
                    // キャンセル発生
                    args.Cancel = true;
                }
                else
                {
                    throw ex;
                }
            }
            finally
            {
                // The connection is closed on every path before RunWorkerCompleted fires.
                Disconnect();
            }
        }

        /// <summary>
        /// 外部メディアのファイルリスト取得のジョブが終了したときに呼ばれる
        /// </summary>
        /// <param name="sender">送信元オブジェクト</param>
        /// <param name="args">送信時の付加情報</param>
        private void ExFileDataGetWorkerCompleted(object sender, RunWorkerCompletedEventArgs args)
        {
            // At most one of the three callbacks runs, and none when its delegate is null.
            if (args.Cancelled)
            {
                if (Cancelled != null)
                {
                    Cancelled(); // キャンセルしたらコールバック呼ぶ
                }
            }
            else if (args.Error != null)
            {
                // ここのargs.ErrorはExFileDataGetWorker()でスローされた例外
                if (Except != null)
                {
                    Except(args.Error);
                }
            }
            else
            {
                // 外部メディアのファイル取得完了イベント
                if (ExFileDataGetCompleted != null)
                {
                    ExFileDataGetCompleted();
                }
            }
        }

        /// <summary>
        /// リスト取得用コマンド文字列を作る
        /// </summary>
        /// <param name="parameter">パラメータ</param>
        /// <returns>作成したコマンド文字列</returns>
        private string GetCommandString(ExFileDataParameter parameter)
        {
            string command = null;

            if (parameter != null)
            {
                if (parameter.idList != null)
                {
                    // IDs are joined with ':'; an empty list still produces ID= with nothing after
                    // it.
                    string id = string.Join(":", parameter.idList.ToArray());
                    command = string.Format(URI_WVDATA_EXFILEDATA, id);
                }
                else
                {
                    // なければファイル分類、日時指定取得用URIを生成
                    if(parameter.type == ExFileType.O)
                    {
                        // ファイル分類と日時指定どちらでもない場合は何もしない
                        return command;
                    }
                    
                    string type = parameter.type.ToString();
                    string fromdate = "";
                    string todate = "";

                    // NULL_DATETIME equals DateTime.MinValue, so a caller passing MinValue also
                    // leaves that bound empty.
                    if (parameter.fromDate != ExFileDataParameter.NULL_DATETIME)
                    {
                        fromdate = string.Format("{0:0000}{1:00}{2:00}{3:00}{4:00}{5:00}", parameter.fromDate.Year, parameter.fromDate.Month, parameter.fromDate.Day, parameter.fromDate.Hour, parameter.fromDate.Minute, parameter.fromDate.Second);
                    }
                    if (parameter.toDate != ExFileDataParameter.NULL_DATETIME)
                    {
                        todate = string.Format("{0:0000}{1:00}{2:00}{3:00}{4:00}{5:00}", parameter.toDate.Year, parameter.toDate.Month, parameter.toDate.Day, parameter.toDate.Hour, parameter.toDate.Minute, parameter.toDate.Second);
                    }
                    // The date URI is used even with both bounds unset, giving date=: with nothing
                    // on either side of the colon.
                    command = string.Format(URI_WVDATA_EXFILEDATA_DATE, type, fromdate, todate);
                }
            }

            return command;
        }

        /// <summary>
        /// imageのContent-Lengthからimage部のbyte数を取得する
        /// </summary>
        /// <param name="contentLength">Content-Length</param>
        /// <returns>imageのbyte数</returns>
        private int GetImageSizeByContentLength(string contentLength)
        {
            //文字列が不正な場合は -1 返して終了
            //"Content-Length: 37449\r\n"
            
            string key = "Content-Length: ";

            // The line must be longer than the key and start with it. Content-Length: 37449 yields
            // 37449, Content-Length: abc yields 0 from the failed TryParse, and any other line
            // yields -1; the caller treats 0 and -1 alike as errors.
            if(key.Length < contentLength.Length && String.Compare(contentLength, 0, key, 0, key.Length) == 0)
            {
                int length = 0;
                Int32.TryParse(contentLength.Replace(key, ""), out length);
                return length;
            }
            return -1;
        }

        /// <summary>
        /// 外部メディアのファイルリスト取得のパラメータ
        /// </summary>
        private class ExFileDataParameter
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
            public ExFileDataParameter()
            {
                // type O with a null idList makes GetCommandString return null, so no request is
                // sent.
                this.idList = null;
                this.type = ExFileType.O;
                this.fromDate = NULL_DATETIME;
                this.toDate = NULL_DATETIME;
            }

            /// <summary>
            /// コンストラクタ
            /// </summary>
            public ExFileDataParameter(List<string> idList)
            {
                this.idList = idList;
                this.type = ExFileType.O;
                this.fromDate = NULL_DATETIME;
                this.toDate = NULL_DATETIME;
            }

            /// <summary>
            /// コンストラクタ
            /// </summary>
            public ExFileDataParameter(ExFileType type, DateTime fromDate, DateTime toDate)
            {
                // A null idList with any type other than O selects the type/date URI.
                this.idList = null;
                this.type = type;
                this.fromDate = fromDate;
                this.toDate = toDate;
            }
        }
    }
}
