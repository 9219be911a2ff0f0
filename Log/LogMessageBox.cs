/*
 * Shows log-tool messages whose text is the application resource named exactly like the
 * MessageCode member, formatted with a newline as argument {0}. The prefix of the member name
 * picks the icon: Error gives a hand and Warning an exclamation mark. The integer overload sends
 * Error_Other to the variant that adds error details. Every other code goes to the plain dialog.
 */
namespace Selnevel.AdminTool.Log {
    using System.Collections;
    using System.Diagnostics.CodeAnalysis;
    using System.Windows;
    using Selnevel.Common.Tools;

    /// <summary>
    /// Message box class for Log tool.
    /// </summary>
    public class LogMessageBox {
        /// <summary>
        /// Member names double as resource keys, and their Error or Warning prefix decides the
        /// icon. A new or renamed member therefore needs a matching resource and prefix. None means
        /// no message.
        /// </summary>
        public enum MessageCode {
            None,

            Error_Other,
            Error_OutOfMemory,
            Error_Connection,
            Error_ConnectionDestinationNotSafe,
            Error_LVFileOpenFailed,
            Error_LVSaveFileFailed,
            Error_ConnectingCameraFailed,

            Warning_LogConflictInSamePC,
            Warning_LVNotExistLogs,
            Warning_LVFileNotFound,
            Warning_LVTooLargerData,
            Warning_LVTooEarlierDate,
            Warning_CameraAuthentication,
            Warning_InsifficientPrivilege,
            Warning_LVSearchResultIsNotExist,
            Warning_LVFileFormatInvalid,
            Warning_UrgedRestart,
            Warning_CouldNotConnect,
            Warning_PasswordChanged,
        }

        #region Public Method
        /// <summary>
        /// Show Error Message Method.
        /// </summary>
        /// <param name="msgBoxEx">Message Box</param>
        /// <param name="msgCode">Message ID</param>
        /// <returns>button clicked by user.</returns>
        public static MessageBoxResult ShowMessage(MessageBoxEx msgBoxEx, MessageCode msgCode) {
            // Returns None without showing anything when msgBoxEx is null or the code is None.
            // Only Error_ConnectionDestinationNotSafe asks Yes/No, and every other code shows OK.
            // Warning_PasswordChanged uses ShowTopMost; the rest use Show.
            MessageBoxResult msgBoxResult = MessageBoxResult.None;
            if (msgBoxEx != null && msgCode != MessageCode.None) {
                string msgText = string.Format((string)(Application.Current.FindResource(msgCode.ToString())), "\n");
                MessageBoxButton msgBoxButton = MessageBoxButton.OK;
                MessageBoxImage msgBoxImage = MessageBoxImage.None;

                if (msgCode == LogMessageBox.MessageCode.Error_ConnectionDestinationNotSafe) {
                    msgBoxButton = MessageBoxButton.YesNo;
                }

                if (msgCode.ToString().StartsWith("Error")) {
                    msgBoxImage = MessageBoxImage.Hand;
                } else if (msgCode.ToString().StartsWith("Warning")) {
                    msgBoxImage = MessageBoxImage.Exclamation;
                } else if (msgCode.ToString().StartsWith("Information")) {
                    msgBoxImage = MessageBoxImage.Asterisk;
                }
                switch (msgCode) {
                    case MessageCode.Warning_PasswordChanged:
                        msgBoxResult = msgBoxEx.ShowTopMost(msgText, msgBoxButton, msgBoxImage);
                        break;
                    default:
                        msgBoxResult = msgBoxEx.Show(msgText, msgBoxButton, msgBoxImage);
                        break;
                }
            }
            return msgBoxResult;
        }

        /// <summary>
        /// Show message with the specified error information.
        /// </summary>
        /// <param name="msgBoxEx">Message box</param>
        /// <param name="msgCode">Message code</param>
        /// <param name="errorInfo">Error information</param>
        public static void ShowMessageWithErrorInfo(MessageBoxEx msgBoxEx, MessageCode msgCode, string errorInfo) {
            // Any exception while loading the text or showing the dialog is swallowed, so a
            // missing resource simply shows nothing.
            if (msgBoxEx == null) {
                return;
            }

            try {
                MessageBoxImage msgBoxImage = MessageBoxImage.None;
                if (msgCode.ToString().StartsWith("Error")) {
                    msgBoxImage = MessageBoxImage.Hand;
                } else if (msgCode.ToString().StartsWith("Warning")) {
                    msgBoxImage = MessageBoxImage.Exclamation;
                } else if (msgCode.ToString().StartsWith("Information")) {
                    msgBoxImage = MessageBoxImage.Asterisk;
                }

                msgBoxEx.ShowExcept(string.Format((string)(Application.Current.FindResource(msgCode.ToString())), "\n"), msgBoxImage, errorInfo);
            } catch {
                // Do nothing.
            }
        }

        /// <summary>
        /// Loads the text of every code except None, in declaration order. FindResource throws if
        /// any of those keys has no resource.
        /// </summary>
        public static void GetMessageList(out string[] messageList, out string[] statusMessageList) {
            messageList = null;
            statusMessageList = null;
            ArrayList strList = new ArrayList();
            foreach (MessageCode code in MessageCode.GetValues(typeof(MessageCode))) {
                if (code.ToString() != MessageCode.None.ToString()) {
                    strList.Add((string)(Application.Current.FindResource(code.ToString())));
                }
            }
            messageList = (string[])strList.ToArray(typeof(string));
        }

        public static MessageBoxResult ShowMessage(MessageBoxEx msgBoxEx, int msgCode, string statusMessage) {
            // Error_Other has the value 1 because None is 0. Its dialog gets statusMessage as the
            // error detail, with a fixed text used when statusMessage is null, and this branch
            // always returns OK. Any other integer is cast to MessageCode without a range check.
            if (msgCode == (int)MessageCode.Error_Other) {
                ShowMessageWithErrorInfo(msgBoxEx, (MessageCode)msgCode, statusMessage ?? "test");
                return MessageBoxResult.OK;
            } else {
                return ShowMessage(msgBoxEx, (MessageCode)msgCode);
            }
        }
        #endregion
    }
}
