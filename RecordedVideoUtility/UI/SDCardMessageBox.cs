/*
 * Shows localized message boxes for fixed message codes and gathers their texts. Each code's enum
 * name is also the key of its format string in the application resources. ShowMessage builds the
 * text from that string and an optional status text, picks buttons from the code, and picks the
 * icon from the name's Error, Warning or Information prefix. It then passes everything to the
 * MessageBoxEx it is given. The int overload sends Error_Other to ShowMessageWithErrorInfo and
 * every other number to the enum overload. Exceptions during display are swallowed, and the caller
 * then gets MessageBoxResult.None.
 */
using System;

using System.Windows;
using System.Collections;
using Selnevel.RecordedVideoUtility.Logic.Util;

using Selnevel.Common.Tools;

namespace Selnevel.RecordedVideoUtility.UI
{
    public class SDCardMessageBox
    {
        /// <summary>
        /// The name prefix (Error, Warning, Information) picks the icon, and the numeric value
        /// matters to the int overload of ShowMessage, which checks for Error_Other (2).
        /// </summary>
        public enum MessageCode
        {
            None,							// 0

            Error_OutOfMemory,              // 1
            Error_Other,                    // 2
            Error_Connection,               // 3
            Error_ConnectionDestinationNotSafe, // 4
            Error_ConvertMovFailed,         // 5
            Error_UpdateFailed,             // 6
            Error_SaveFileFailed,           // 7
            Error_UpdateCameraFailed,       // 8
            Error_UpdateDownloadFailed,     // 9
            Error_DownloadFolderCreateFailed, // 10
            Error_ConnectingCameraFailed,   // 11
            Error_PlayH264,					// 12
            Error_File,                     // 13

            Warning_CameraAuthentication,   // 14
            Warning_InsifficientPrivilege,  // 15
            Warning_UrgedRestart,           // 16
            Warning_CouldNotConnect,        // 17
            Warning_PasswordChanged,        // 18
            Warning_ConflictRecUtilitySamePC,   // 19
            Warning_ConflictRecUtility,     // 20
            Warning_DownloadLimit,          // 21
            Warning_NotFoundSdData,         // 22
            Warning_NotFoundDownloadData,   // 23
            Warning_NoSd,                   // 24
            Warning_ExecPlayerFailed,       // 25
            Warning_CameraAction,			// 26
            Warning_TooEarlierDate,			// 27
            Warning_NotFoundFolder,			// 28
            Warning_SdManagedInfoUnusual,	// 29
            Warning_OverwritingDifferentFormatImage,    // 30
            Warning_OverwritingDifferentFormatImage2,    // 31
            Information_ConfirmDeleteSdData, // 32

        }

		
        /// <summary>
        /// Largest number of newline-separated lines of status text kept in a message.
        /// </summary>
        private const int MAX_STATUS_MESSAGE_NUMBER = 20;

        public static System.Windows.MessageBoxResult ShowMessage(MessageBoxEx msgBoxEx, MessageCode msgCode)
        {
            return ShowMessage(msgBoxEx, msgCode, string.Empty);
        }
        
        /// <summary>
        /// Returns None when msgBoxEx is null or any step throws, for example when no resource
        /// exists for msgCode. Otherwise it returns the button the user pressed.
        /// </summary>
        public static System.Windows.MessageBoxResult ShowMessage(MessageBoxEx msgBoxEx, MessageCode msgCode, string statusMessage)
        {
            System.Windows.MessageBoxResult returnValue = System.Windows.MessageBoxResult.None;

            if(msgBoxEx != null)
            {
                try
                {
		    int statusNumber = -1;
		    string msgStrr = String.Empty;
                    //***
                    //*** メッセージの文字列化を行います。
                    //***
                    if (!string.IsNullOrEmpty(statusMessage))
                    {
                        //***
                        //*** 改行で区切られた個数が20個を超える場合は20個までにトリミングします。
                        //***
                        string[] splittedStatusMessage = statusMessage.Split(new char[] { '\n' });
                        // Example: a status text of 25 lines becomes its first 20 lines joined
                        // again with "\n", and the last 5 lines are dropped.
                        if (splittedStatusMessage.Length > MAX_STATUS_MESSAGE_NUMBER)
                        {
                            Array.Resize<string>(ref splittedStatusMessage, MAX_STATUS_MESSAGE_NUMBER);
                            statusMessage = string.Join("\n", splittedStatusMessage);
                        }
                    }
		    // A status text that parses as an int, such as "404", fills format slot {0} by itself.
		    // Null, empty or other text gets "\n" in slot {0}, so the resource string decides
		    // where the line break goes.
		    if(int.TryParse(statusMessage, out statusNumber)){
		        msgStrr = String.Format((string)Application.Current.FindResource(msgCode.ToString()), statusMessage);
		    }else if(statusMessage!=null){
		        // Empty text also takes this branch, with "\n" in slot {0} and an empty string in
		        // slot {1}.
		        msgStrr = String.Format((string)Application.Current.FindResource(msgCode.ToString()), "\n", statusMessage);
		    }else{
		        msgStrr = String.Format((string)Application.Current.FindResource(msgCode.ToString()), "\n");
		    }

                    //***
                    //*** 表示するButtonの種類を決定します。
                    //***
                    MessageBoxButton msgButton;
                    // Only these two codes ask the user to choose. Every other code gets a single
                    // OK button, so the result is then OK or None.
                    switch (msgCode)
                    {
                        case MessageCode.Error_ConnectionDestinationNotSafe:
                            msgButton = MessageBoxButton.YesNo;
                            break;

                        case MessageCode.Information_ConfirmDeleteSdData:
                            msgButton = MessageBoxButton.OKCancel;
                            break;

                        default:
                            msgButton = MessageBoxButton.OK;
                            break;
                    }

                    //***
                    //*** メッセージに対応したアイコンを表示します。
                    //***
                    MessageBoxImage msgImage = MessageBoxImage.None;
                    // The None code matches no prefix and keeps MessageBoxImage.None.
                    if (msgCode.ToString().StartsWith("Error"))
                    {
                        msgImage = MessageBoxImage.Error;
                    }
                    else if (msgCode.ToString().StartsWith("Warning"))
                    {
                        msgImage = MessageBoxImage.Warning;
                    }
                    else if (msgCode.ToString().StartsWith("Information"))
                    {
                        msgImage = MessageBoxImage.Information;
                    }

                    // Only the restart and password-changed warnings use ShowTopMost. All other
                    // codes, including Warning_CouldNotConnect, go through the normal Show.
                    switch (msgCode)
                    {
                        case MessageCode.Warning_UrgedRestart:
                        case SDCardMessageBox.MessageCode.Warning_PasswordChanged:
                            returnValue = msgBoxEx.ShowTopMost(msgStrr, msgButton, msgImage);
                            break;

		    	case MessageCode.Warning_CouldNotConnect:
                        default:
                            returnValue = msgBoxEx.Show(msgStrr, msgButton, msgImage);
                            break;
		    }
                }
                catch (Exception)
                {
                }
            }

            return returnValue;
        }

        //*** [v.2.2.0.1] EULA ***
        public static System.Windows.MessageBoxResult ShowH264EULA(MessageBoxEx msgBoxEx)
        {
            // Without a MessageBoxEx nothing is shown and None is returned.
            MessageBoxResult returnValue = MessageBoxResult.None;

            if (msgBoxEx != null)
            {
                returnValue = msgBoxEx.ShowH264EULA();
            }

            return returnValue;
        }


        /// <summary>
        /// メッセージを表示します。
        /// </summary>
        /// <param name="msgBoxEx"></param>
        /// <param name="msgCode"></param>
        /// <param name="errorInfo"></param>
        public static void ShowMessageWithErrorInfo(MessageBoxEx msgBoxEx, MessageCode msgCode, string errorInfo)
        {
            // Unlike ShowMessage, this always puts a line break in slot {0}, passes errorInfo to
            // ShowExcept as its own argument and returns no result. Any exception, such as a
            // missing resource, is swallowed.
            if (msgBoxEx != null)
            {
                try
                {
                    //***
                    //*** メッセージに対応したアイコンを表示します。
                    //***
                    MessageBoxImage msgImage = MessageBoxImage.None;
                    if (msgCode.ToString().StartsWith("Error"))
                    {
                        msgImage = MessageBoxImage.Error;
                    }
                    else if (msgCode.ToString().StartsWith("Warning"))
                    {
                        msgImage = MessageBoxImage.Warning;
                    }
                    else if (msgCode.ToString().StartsWith("Information"))
                    {
                        msgImage = MessageBoxImage.Information;
                    }

                    msgBoxEx.ShowExcept(String.Format((string)Application.Current.FindResource(msgCode.ToString()), "\n"), msgImage, errorInfo);
                }
                catch
                {
                }
            }
        }

        //*** [v.1.1.0.1] インストール時の文字列妥当性確認用に修正 ***

        //***
        //*** 各言語のMessageリソースを取得し，取得したリソース一覧を渡します。
        //***
        public static void GetMessageList(out string[] messageList, out string[] statusMessageList)
        {

	    messageList = null;		
	    statusMessageList = null;

	    ArrayList arraylist = new ArrayList();
            // Walks the codes in enum order and collects one resource string per code except None,
            // so messageList has one entry fewer than the enum.
            foreach (MessageCode msgCode in Enum.GetValues(typeof(MessageCode)))
            {
                if(msgCode.ToString() != "None")
		{
                    // No catch here, so FindResource throws out of this method if any code lacks a
                    // resource string.
                    arraylist.Add((string)Application.Current.FindResource(msgCode.ToString()));
		}
            }
	    messageList = (string[])arraylist.ToArray(typeof(System.String));
        }

        /// <summary>
        /// Lets callers pass the numeric value of a MessageCode and casts it back to the enum.
        /// </summary>
        public static System.Windows.MessageBoxResult ShowMessage(MessageBoxEx msgBoxEx, int msgCode, string statusMessage)
        {
	    if(msgCode == (int)MessageCode.Error_Other){
	        // Error_Other goes through the error-info dialog with the status text as its detail,
	        // or a fixed text when that is null, and reports OK without asking the user.
	        ShowMessageWithErrorInfo(msgBoxEx, (MessageCode)msgCode, statusMessage ?? "test");
		return(MessageBoxResult.OK);
	    }else{
                return ShowMessage(msgBoxEx, (MessageCode)msgCode, statusMessage);
	    }
        }

    }
}
