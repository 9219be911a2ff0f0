using System;
using System.Windows;
using System.Collections;

using Selnevel.Common.Tools;

namespace Selnevel.AdminTool.PresetFix
{
    /// <summary>
    /// PresetFixMessageBox class
    /// 
    /// This class is an interface class, and exclusively has the MessageCode enum
    /// and a method which shows the specific information based on the MessageCode;
    /// </summary>
    public class PresetFixMessageBox
    {
        #region enum
        /// <summary>
        /// MessageCode enum
        /// 
        /// This enum specifies the messages to be displayed.
        /// The PresetFixMainDialog class can get the specific message information and 
        /// display it by calling the ShowMessage method of this class.
        /// </summary>
        public enum MessageCode
        {
            /// <summary>The null code. </summary>
            None = 0,
            /// <summary>Error_OutOfMemory. </summary>
            Error_OutOfMemory,
            /// <summary>Error_Other. </summary>
            Error_Other,
            /// <summary>Error_Connection. </summary>
            Error_Connection,
            /// <summary>Error_LoadSettings. </summary>
            Error_LoadSettings,
            /// <summary>Error_ConnectionDestinationNotSafe. </summary>
            Error_ConnectionDestinationNotSafe,
            /// <summary>Warning_Conflict. </summary>
            Warning_Conflict,
            /// <summary>Warning_ConflictInSamePC. </summary>
            Warning_ConflictInSamePC,
            /// <summary>Warning_CameraAuthentication. </summary>
            Warning_CameraAuthentication,
            /// <summary>Warning_CanNotGetCameraControlRight. </summary>
            Warning_CanNotGetCameraControlRight,
            /// <summary>Warning_InsifficientPrivilege. </summary>
            Warning_InsifficientPrivilege,
            /// <summary>Warning_UrgedRestart. </summary>
            Warning_UrgedRestart,
            /// <summary>Warning_InvalidPresetSettings. </summary>
            Warning_InvalidPresetSettings,
            /// <summary>Warning_CloseWithoutSaving. </summary>
            Warning_CloseWithoutSaving,
            /// <summary>Warning_CouldNotConnect. </summary>
            Warning_CouldNotConnect,
            /// <summary>Warning_PasswordChanged. </summary>
            Warning_PasswordChanged,
            /// <summary>Information_AdminConflict. </summary>
            Information_AdminConflict,
            /// <summary>Information_PresetSettingChanged. </summary>
            Information_PresetSettingChanged,
        }
        #endregion

        #region Constants
        /// <summary>
        /// Status messages are cut to this many lines. For example, 25 lines shown as 20.
        /// </summary>
        private const int MAX_STATUS_MESSAGE_NUMBER = 20;
        #endregion

        #region StatusMessageCode ENUM
        /// <summary>
        /// Names must match resource keys, because GetMessageList looks each one up by name.
        /// </summary>
        private enum StatusMessageCode
        {
            Other_PresetNameRepetitionErrorStatusMessage,
        }
        #endregion

        /// <summary>
        /// Show message and return dialog result.
        /// </summary>
        /// <param name="msgBoxEx">The MessageBoxEx instance.</param>
        /// <param name="msgCode">The message code.</param>
        /// <returns>The user's operation result.</returns>
        public static MessageBoxResult ShowMessage(MessageBoxEx msgBoxEx, MessageCode msgCode)
        {
            return ShowMessage(msgBoxEx, msgCode, string.Empty);
        }

        /// <summary>
        /// Show message and return dialog result.
        /// </summary>
        /// <param name="msgBoxEx">The MessageBoxEx instance.</param>
        /// <param name="msgCode">The message code.</param>
        /// <param name="statusMessage">The status message.</param>
        /// <returns>The user's operation result.</returns>
        public static MessageBoxResult ShowMessage(MessageBoxEx msgBoxEx, MessageCode msgCode, string statusMessage)
        {
            MessageBoxResult result = MessageBoxResult.None;

            // Returns None without showing anything when msgBoxEx is null or the code is None.
            if (msgBoxEx != null && MessageCode.None != msgCode)
            {
                #region Trim Status Message count
                if (!string.IsNullOrEmpty(statusMessage))
                {
                    string[] statusMessages = statusMessage.Split('\n');
                    if (MAX_STATUS_MESSAGE_NUMBER < statusMessages.Length)
                    {
                        // Extra lines are dropped from the end, and the remaining lines are joined
                        // again with "\n".
                        Array.Resize(ref statusMessages, MAX_STATUS_MESSAGE_NUMBER);
                        statusMessage = string.Join("\n", statusMessages);
                    }
                }
                #endregion

                // Enum names are used as resource keys. The resource text gets a line break as {0}
                // and the status message as {1}.
                string message =
                    string.Format((string)Application.Current.FindResource(msgCode.ToString()), "\n", statusMessage);
                MessageBoxButton mbb = MessageBoxButton.OK;
                MessageBoxImage mbi = MessageBoxImage.None;

                // Button type
                switch (msgCode)
                {
                    case MessageCode.Error_ConnectionDestinationNotSafe:
                    case MessageCode.Information_AdminConflict:
                        mbb = MessageBoxButton.YesNo;
                        break;
                    case MessageCode.Information_PresetSettingChanged:
                        mbb = MessageBoxButton.OKCancel;
                        break;
                }

                // Alert identification
                if (msgCode.ToString().StartsWith("Error"))
                {
                    mbi = MessageBoxImage.Hand;
                }
                else
                    if (msgCode.ToString().StartsWith("Warning"))
                    {
                        mbi = MessageBoxImage.Exclamation;
                    }
                    else
                        if (msgCode.ToString().StartsWith("Information"))
                        {
                            mbi = MessageBoxImage.Asterisk;
                        }

                // Popup to the top of the window
                switch (msgCode)
                {
                    case MessageCode.Warning_UrgedRestart:
                    case MessageCode.Warning_CloseWithoutSaving:
                    case MessageCode.Warning_PasswordChanged:
                        result = msgBoxEx.ShowTopMost(message, mbb, mbi);
                        break;
                    // Modeless display returns no result, so this code always yields None.
                    case MessageCode.Warning_InvalidPresetSettings:
                        msgBoxEx.ShowModeless(message, mbb, mbi);
                        break;
                    default:
                        result = msgBoxEx.Show(message, mbb, mbi);
                        break;
                }
            }

            return result;
        }

        /// <summary>
        /// Shows the message together with error information.
        /// </summary>
        /// <param name="msgBoxEx">The MessageBoxEx instance.</param>
        /// <param name="msgCode">The message code.</param>
        /// <param name="errorInfo">The error message.</param>
        public static void ShowMessageWithErrorInfo(MessageBoxEx msgBoxEx, MessageCode msgCode, string errorInfo)
        {
            if (msgBoxEx != null)
            {
                try
                {
                    MessageBoxImage mbi = MessageBoxImage.None;

                    if (msgCode.ToString().StartsWith("Error"))
                    {
                        mbi = MessageBoxImage.Hand;
                    }
                    else
                        if (msgCode.ToString().StartsWith("Warning"))
                        {
                            mbi = MessageBoxImage.Exclamation;
                        }
                        else
                            if (msgCode.ToString().StartsWith("Information"))
                            {
                                mbi = MessageBoxImage.Asterisk;
                            }

                    msgBoxEx.ShowExcept(
                        string.Format((string)Application.Current.FindResource(msgCode.ToString()), "\n"),
                        mbi,
                        errorInfo);
                }
                catch
                {
                    // Failure in showing the message is ignored
                }
            }
        }

        /// <summary>
        /// This method gets the message information.
        /// </summary>
        /// <param name="messageList">message info</param>
        /// <param name="statusMessageList">status message info</param>
        public static void GetMessageList(out string[] messageList, out string[] statusMessageList)
        {
            messageList = null;
            statusMessageList = null;

            try
            {
                ArrayList list = new ArrayList();
                // Codes are returned in enum order, with None skipped.
                foreach (MessageCode item in Enum.GetValues(typeof(MessageCode)))
                {
                    if (item.ToString() != MessageCode.None.ToString())
                    {
                        list.Add((string)Application.Current.FindResource(item.ToString()));
                    }
                }
                messageList = (string[])list.ToArray(typeof(string));

                list = new ArrayList();
                foreach (StatusMessageCode item in Enum.GetValues(typeof(StatusMessageCode)))
                {
                    list.Add((string)Application.Current.FindResource(item.ToString()));
                }
                statusMessageList = (string[])list.ToArray(typeof(string));
            }
            catch
            {
                // Error processing is omitted
            }
        }

        /// <summary>
        /// Shows error message.
        /// </summary>
        /// <param name="msgBoxEx">The MessageBoxEx instance.</param>
        /// <param name="msgCode">The message code.</param>
        /// <param name="statusMessage">The status message.</param>
        /// <returns>message box result</returns>
        public static MessageBoxResult ShowMessage(MessageBoxEx msgBoxEx, int msgCode, string statusMessage)
        {
            MessageCode presetFixMessageCode = (MessageCode)msgCode;
            if (MessageCode.Information_PresetSettingChanged == presetFixMessageCode)
            {
                // For this code, the caller's status message is always replaced by a resource
                // text.
                statusMessage = (string)Application.Current.FindResource("Other_Preset_Debug");
            }

            if (MessageCode.Error_Other == presetFixMessageCode)
            {
                // Error_Other is always shown with error information and always reports OK. A null
                // status message is replaced with a literal.
                ShowMessageWithErrorInfo(msgBoxEx, (MessageCode)msgCode, statusMessage ?? "test");
                return MessageBoxResult.OK;
            }
            return ShowMessage(msgBoxEx, (MessageCode)msgCode, statusMessage);
        }
    }
}
