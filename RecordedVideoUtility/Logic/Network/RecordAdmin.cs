/*
 * Reads one setting, element bc00, from the device's admin settings endpoint and returns its raw
 * value text. GetGMTOffset builds the query and checks the first reply line through
 * GetCommandResult, which reads the Status and ServerError numbers via GetIntValue. It then scans
 * every line for a name ending in the element code. Any error status yields an empty string, while
 * exceptions are rethrown after the connection is closed.
 */
using System;
using Selnevel.Common.NetWork;
using System.ComponentModel;
using System.Web;

namespace Selnevel.RecordedVideoUtility.Logic.Network
{
    /// <summary>
    /// レコーダからのサマータイム・TimeZone設定取得を行うクラス
    /// </summary>
    class RecordAdmin : HttpProtocol
    {
        private const string URI_COMMAND_ADMIN = "admin/-set-?";
        private static readonly char COMMAND_DELIMITER = '&';
        private const string ADMIN_PARAM_ERRORMSG = "em=2";
        private const string ADMIN_PARAM_ELEMENT = "el={0}";
        private const string ADMIN_ELEMENT_TIMEZONE = "bc00";

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public RecordAdmin(ConnectionData connectData)
            : base(connectData)
        {
            // BackgroundWorkerのコンストラクタにバックグラウンドで行う処理を行います宣言する必要があります。
            backgroundWorker = new BackgroundWorker();
        }

        /// <summary>
        /// GMT時計時間、TimeZone取得メソッド
        /// </summary>
        /// <returns>取得したTimeZone設定値 取得できなければ空文字列</returns>
        public string GetGMTOffset()
        {
            // String plus char concatenation yields admin/-set-?em=2& before the element parameter
            // is appended, giving admin/-set-?em=2&el=bc00.
            string readParam = URI_COMMAND_ADMIN + ADMIN_PARAM_ERRORMSG + COMMAND_DELIMITER;
            string elmentParam = ADMIN_ELEMENT_TIMEZONE;

            // パラメータ部を設定
            readParam += string.Format(ADMIN_PARAM_ELEMENT, elmentParam);

            // リクエスト設定
            RequestSettings req = new RequestSettings();

            // Returned unchanged as an empty string when Connect fails or no line carries the
            // element.
            string result = string.Empty;

            try
            {
                // 切断状態から制御を取得
                if (Connect(readParam, req))
                {
                    string response = this.ReadAllString();

                    // レスポンスの各項目を取得
                    string[] results = response.Split('\n');

                    // String.Split always returns at least one element, so the status check on the
                    // first line always runs.
                    if (results.Length > 0)
                    {
                        // レスポンスのエラーチェック
                        GetCommandResultErrorType errorType = GetCommandResult(results[0]);

                        // 軽減のエラーが見つけたら処理を終了します。
                        if (errorType != GetCommandResultErrorType.None)
                        {
                            return string.Empty;
                        }
                    }

                    // 取得値を設定
                    foreach (string val in results)
                    {
                        // Only the text between the first and second '=' is kept as the value; a
                        // line without '=' is skipped.
                        string[] workVal = val.Split('=');

                        if (workVal.Length > 1)
                        {
                            if (workVal[0].EndsWith(ADMIN_ELEMENT_TIMEZONE))
                            {
                                // Later matching lines overwrite earlier ones, so the last match
                                // wins; the status line is scanned too.
                                result = workVal[1];
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // Runs on every path, including the early empty-string return and rethrown
                // exceptions.
                Disconnect();
            }

            return result;
        }

        #region 通信結果のステータスエラーを取得

        #region コマンドエラーの明細
        private enum GetCommandResultErrorType
        {
            None = 0,           //0：取得正常、通信エラー
            NoStatusError = -1, //-1：コマンド未実行
            ConflictError = -2, //-2：コンフリクト発生
            ServerError = 1,    //1：サーバ内部のエラー
            SettingError = 2    //2：設定無効
        }
        #endregion

        /// <summary>
        /// コマンドエラーを取得
        /// </summary>
        /// <param name="output">コマンド実行結果</param>
        /// <returns>コマンドエラー</returns>
        private GetCommandResultErrorType GetCommandResult(string output)
        {
            // An empty first line means the reply carried no status at all.
            if (string.IsNullOrEmpty(output))
            {
                // index[0]が空白で適正データが返ってこない為エラー
                return GetCommandResultErrorType.NoStatusError;
            }

            GetCommandResultErrorType commandResultErrorType = GetCommandResultErrorType.None;
            // GetStatus yields -1 when Status= is missing or unparsable, which falls to the
            // default case.
            switch (this.GetStatus(output))
            {
                case 1:
                    // Status 1 with ServerError 5 is a conflict; any other ServerError value,
                    // including -1 when it is absent, counts as a server error.
                    if (this.GetServerError(output) == 5)
                    {
                        // Request has conflict
                        commandResultErrorType = GetCommandResultErrorType.ConflictError;
                    }
                    else
                    {
                        commandResultErrorType = GetCommandResultErrorType.ServerError;
                    }
                    break;

                // Statuses 0 and 2 both leave the result at None, so the caller goes on to read
                // the value.
                case 0:
                    // Request has succeeded
                    break;

                case 2:
                    // Request has net worked
                    break;

                default:
                    commandResultErrorType = GetCommandResultErrorType.NoStatusError;
                    break;
            }
            return commandResultErrorType;
        }

        /// <summary>
        /// レスポンスのコマンド結果からステータスを取得
        /// </summary>
        /// <param name="output">コマンド実行結果</param>
        /// <returns>ステータス</returns>
        private int GetStatus(string output)
        {
            int status;
            GetIntValue(output, "Status", out status);

            return status;
        }

        /// <summary>
        /// レスポンスのコマンド結果からServerErrorを取得
        /// </summary>
        /// <param name="output">コマンド実行結果</param>
        /// <returns>ServerError</returns>
        private int GetServerError(string output)
        {
            int serverError;
            GetIntValue(output, "ServerError", out serverError);

            return serverError;
        }

        /// <summary>
        /// レスポンスから指定した名前の値を取得
        /// </summary>
        /// <param name="output">コマンド実行結果</param>
        /// <param name="name">取得対象名</param>
        /// <param name="value">取得値</param>
        /// <returns>処理結果</returns>
        private bool GetIntValue(string output, string name, out int value)
        {
            // Preset so every failure path, including the swallowed exceptions below, reports -1
            // together with false.
            value = -1;

            // UrlDecode runs before the search, so percent-encoded separators become ':' or
            // newline and take part in the split.
            try
            {
                // URLデコードする
                output = HttpUtility.UrlDecode(output);

                // 指定した名前を取得し、コマンド実行成否を返す
                int idx = output.IndexOf(name + "=");
                if (idx >= 0)
                {
                    // Takes everything after the first name= found anywhere in the text. For
                    // Status=1:ServerError=5 this is 5 when name is ServerError, and
                    // 1:ServerError=5 when name is Status, which the split below cuts to 1.
                    string status = output.Substring(idx + (name + "=").Length);

                    // ステータス値が複数同梱された状態で取得可能なので、成功失敗に関する値のみ取得
                    status = status.Split(new string[] { "\n", ":" }, StringSplitOptions.RemoveEmptyEntries)[0];

                    // Int32.Parse throws on non-numeric text, and indexing [0] throws when the
                    // remainder holds only separators; the empty catch turns both into a false
                    // return with value -1.
                    value = Int32.Parse(status);

                    return true;
                }
            }
            catch
            {
            }

            return false;
        }
        #endregion

    }
}
