/*
 * Maps each MessageCode to a localized text, a button set and an icon, and shows it through a
 * caller-supplied MessageBoxEx whose caption is first set to the localized application name. The
 * enum member name doubles as the resource key passed to AdminToolsString.GetString, and its Error
 * or Warning prefix picks the icon. The int-based ShowMessage overload sends Error_Other to
 * ShowMessageWithErrorInfo, which adds an error-detail button, and every other code to the plain
 * ShowMessage. GetMessageList builds the localized texts for every code except None.
 */
using System;
using System.Collections;
using System.Windows;
using Selnevel.Common.Tools;
using Selnevel.Common.Control;

namespace Selnevel.AdminTool.AdminTools
{
    /// <summary>
    /// AdminTools固有のメッセージボックス
    /// </summary>
    public class AdminToolsMessageBox : MessageBoxEx
    {
        /// <summary>
        /// メッセージコード定義
        /// </summary>
        public enum MessageCode
        {
            /// <summary>なし</summary>
            None = 0,
            /// <summary>カメラ未通信</summary>
            Warning_NotConnect,
            /// <summary>未サポートコマンド実行</summary>
            Warning_NotSupport,
            /// <summary>権限不足</summary>
            Warning_InsifficientPrivilege,
            /// <summary>カメラ認証</summary>
            Warning_CameraAuthentication,
            /// <summary>メモリ不足</summary>
            Error_OutOfMemory,
            /// <summary>その他エラー</summary>
            Error_Other,
            /// <summary>不正な接続先</summary>
            Error_ConnectionDestinationNotSafe,
            /// <summary>接続エラー</summary>
            Error_Connection,
            /// <summary>設定ファイル読込エラー</summary>
            Error_LoadSettings,
            /// <summary>ツール・ページを開けない</summary>
            Warning_OpenFailed
        }

        /// <summary>
        /// メッセージを表示する
        /// </summary>
        /// <param name="msgBoxEx">メッセージボックスのオブジェクト</param>
        /// <param name="msgCode">表示するメッセージのコード</param>
        /// <returns>表示したメッセージボックスのリザルト</returns>
        public static MessageBoxResult ShowMessage(MessageBoxEx msgBoxEx, AdminToolsMessageBox.MessageCode msgCode)
        {
            // None is returned unchanged when no box is given or the code is None, so a caller
            // checking the result for Yes sees no consent.
            MessageBoxResult ret = MessageBoxResult.None;
            if ((msgBoxEx != null) &&
                (msgCode != MessageCode.None))
            {
                msgBoxEx.Caption = AdminToolsString.GetString("Other_ApplicationName");
                // The localized text is used as a format string whose {0} placeholder, if present,
                // becomes a newline; a text containing other placeholders or lone braces makes
                // string.Format throw.
                string msgText = string.Format(AdminToolsString.GetString(msgCode.ToString()), "\n");
                MessageBoxButton msgBoxButton = MessageBoxButton.OK;
                MessageBoxImage msgBoxImage = MessageBoxImage.None;
                // Only Error_ConnectionDestinationNotSafe asks a question, so it gets Yes/No;
                // every other code keeps the single OK button.
                switch (msgCode)
                {
                    case MessageCode.Error_ConnectionDestinationNotSafe:
                        msgBoxButton = MessageBoxButton.YesNo;
                        break;
                }

                // The icon comes from the name prefix: Error_Other gives the error icon,
                // Warning_NotSupport the warning icon, and a name with neither prefix keeps no
                // icon.
                if (msgCode.ToString().StartsWith("Error"))
                {
                    msgBoxImage = MessageBoxImage.Error;
                }
                else if (msgCode.ToString().StartsWith("Warning"))
                {
                    msgBoxImage = MessageBoxImage.Warning;
                }
                else if (msgCode.ToString().StartsWith("Information"))
                {
                    msgBoxImage = MessageBoxImage.Information;
                }
                
                ret = msgBoxEx.Show(msgText, msgBoxButton, msgBoxImage);
            }

            return ret;
        }

        /// <summary>
        /// エラー情報ボタン付きメッセージを表示する
        /// </summary>
        /// <param name="msgBoxEx">メッセージボックスのオブジェクト</param>
        /// <param name="msgCode">表示するメッセージのコード</param>
        /// <param name="errorInfo">エラー情報</param>
        public static void ShowMessageWithErrorInfo(
            MessageBoxEx msgBoxEx, MessageCode msgCode, string errorInfo)
        {
            // Unlike ShowMessage, a None code is not filtered out here; only a null box skips the
            // display.
            if (msgBoxEx != null)
            {
                msgBoxEx.Caption = AdminToolsString.GetString("Other_ApplicationName");
                MessageBoxImage msgBoxImage = MessageBoxImage.None;

                if (msgCode.ToString().StartsWith("Error"))
                {
                    msgBoxImage = MessageBoxImage.Error;
                }
                else if (msgCode.ToString().StartsWith("Warning"))
                {
                    msgBoxImage = MessageBoxImage.Warning;
                }
                else if (msgCode.ToString().StartsWith("Information"))
                {
                    msgBoxImage = MessageBoxImage.Information;
                }

                // Besides the formatted message and icon, the box gets the raw error text plus the
                // localized captions for the show-details button and its OK button; nothing is
                // returned to the caller.
                msgBoxEx.ShowExcept(
                    string.Format(AdminToolsString.GetString(msgCode.ToString()), "\n"),
                    msgBoxImage,
                    errorInfo,
                    AdminToolsString.GetString("Other_ShowExceptionButton"),
                    AdminToolsString.GetString("Other_ShowExceptionOKButton"));
            }
        }

        /// <summary>
        /// メッセージのリストを取得する.
        /// </summary>
        /// <param name="messageList">メッセージのリスト</param>
        /// <param name="statusMessageList">ステータスメッセージ用のリスト</param>
        public static void GetMessageList(out string[] messageList, out string[] statusMessageList)
        {
            messageList = null;
            statusMessageList = null;
            //メッセージコードのリスト作成
            ArrayList messageCodeList = new ArrayList();
            // Enum.GetValues yields the codes in ascending value order and None (0) is skipped, so
            // each text sits at index value minus one, e.g. Warning_NotConnect (1) at index 0.
            foreach (MessageCode msgCode in Enum.GetValues(typeof(MessageCode)))
            {
                if (msgCode.ToString() != "None")
                {
                    messageCodeList.Add(AdminToolsString.GetString(msgCode.ToString()));
                }
            }

            // Outside a running application GetString returns empty strings, so the array still
            // has one entry per code, each empty.
            messageList = (string[])messageCodeList.ToArray(typeof(string));
        }

        /// <summary>
        /// メッセージを表示する(カメラ認証設定からの呼び出し用）
        /// </summary>
        /// <param name="msgBoxEx">メッセージボックスのオブジェクト</param>
        /// <param name="msgCode">表示するメッセージのコード</param>
        /// <param name="statusMessage">ステータスメッセージ</param>
        /// <returns></returns>
        public static MessageBoxResult ShowMessage(MessageBoxEx msgBoxEx, int msgCode, string statusMessage)
        {
            // An int equal to Error_Other gets the error-detail box with statusMessage as its
            // detail (or "test" when null) and always reports OK, since ShowMessageWithErrorInfo
            // returns nothing; any other int is cast without a range check, so 0 becomes None and
            // returns None without showing anything.
            if (msgCode == (int)AdminToolsMessageBox.MessageCode.Error_Other)
            {
                ShowMessageWithErrorInfo(msgBoxEx, (MessageCode)(msgCode), statusMessage ?? "test");
                return MessageBoxResult.OK;
            }
            else
            {
                return ShowMessage(msgBoxEx, (MessageCode)(msgCode));
            }
        }
    }
}
