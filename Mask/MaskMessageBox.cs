/*
 * Shows localised messages through MessageBoxEx, using each MessageCode name as the key for an
 * application resource string. ShowMessage trims the status text, formats it into the resource
 * text, picks buttons from a list of codes and the icon from the name prefix, then shows the box
 * as modeless, top-most or normal. The int overload sends Error_Other to ShowMessageWithErrorInfo
 * and everything else to ShowMessage. GetMessageList returns the resource strings for the codes in
 * enum order. The Show methods swallow display failures.
 */
using System;
using System.Windows;
using Selnevel.Common.Tools;

namespace Selnevel.AdminTool.Mask
{
	/// <summary>
	/// メッセージボックス表示クラス
	/// </summary>
	public class MaskMessageBox
	{
		/// <summary>
		/// メッセージ内に表示するステータスメッセージの最大表示行数定義
		/// </summary>
		private const int MAX_STATUS_MESSAGE_NUMBER = 20;

		/// <summary>
		/// メッセージ種別
		/// </summary>
		public enum MessageCode
		{
			/// <summary>
			/// Names double as resource keys, and the Error, Warning or Information prefix chooses
			/// the icon. The implicit numbers are what the int overload casts, so reordering
			/// changes its meaning.
			/// </summary>
			None,
			Error_Other,						//その他のエラー
			Error_OutOfMemory,					//メモリが不足しています
			Error_Connection,					//カメラと通信ができません
			Error_LoadSettings,					//設定値が取得できません
			Error_OperateCamera,				//指定したカメラを操作できません
			Error_ConnectionDestinationNotSafe,	//接続先が信頼できないサーバです

			Warning_Conflict,					//ほかのユーザが使用中です
			Warning_ConflictInSamePC,			//すでにカメラが使用されています
			Warning_CameraAuthentication,		//カメラが認証できません
			Warning_InvalidSettings,			//不正なカメラ番号です
			Warning_CanNotGetCameraControlRight,//カメラの制御権を取得できません
			Warning_InsifficientPrivilege,		//権限がありません
			Warning_CloseWithoutSaving,			//保存しないで終了しますか
			Warning_UrgedRestart,				//リブートが必要です
			Warning_AddMaskBySameParameter,		//同じパンチルズームでマスクが設定されています
			Warning_PrivacyMask,				//プライバシーマスクの設定が適用されるまでしばらく時間が・・・
			Warning_CouldNotConnect,			//カメラと通信ができません
			Warning_ImageFlip,					//高度な映像設定の画像回転を有効にすることを推奨します
			Warning_PasswordChanged,			//パスワードが変更されています
			
			Information_AdminConflict,			//カメラが使用中です
			Information_RecommendCreatingPanorama,	//パノラマ画像の作成を推奨します
			Information_ConfirmDelete,			//削除を行いますか
			Information_SelectWithoutSavingAndCancel, //保存しないで操作してよろしいですか？

			Information_ReloadWithoutSavingAndCancel, //保存しないで更新してよろしいですか？
		}

		/// <summary>
		/// ステータスメッセージ種別
		/// </summary>
		enum StatusMessageCode
		{
			/// <summary>
			/// These names are resource keys; only GetMessageList reads them.
			/// </summary>
			Other_FormatErrorStatusMessage,		//入力されたパラメータに値が入っていません
			Other_PlusIntFormatErrorStatusMessage,	//整数で入力してください
			Other_OverRengeStatusMessage,		//入力された値(n)が設定可能な範囲(x ~ y)をオーバーしています
			Other_OverVideoCtrlStatusMessage,	//制御権をオーバーしています
		}

		/// <summary>
		/// 指定したメッセージコードのメッセージを表示する
		/// </summary>
		/// <param name="msgBoxEx"> メッセージ表示オブジェクト </param>
		/// <param name="msgCode"> メッセージコード </param>
		/// <param name="statusMessage"> 状況メッセージ </param>
		/// <returns> メッセージウィンドウの結果 </returns>
		public static MessageBoxResult ShowMessage(MessageBoxEx msgBoxEx, MessageCode msgCode, string statusMessage)
		{
			// The result stays None if msgBoxEx is null, the code is None, the box is modeless, or
			// an exception is caught.
			MessageBoxResult result = MessageBoxResult.None;
			if (msgBoxEx != null && msgCode != MessageCode.None)
			{
				try
				{
					string[] msgList;
					// Only the first 20 newline-separated lines are kept, so a 25-line status
					// shows 20 lines; any '\r' stays inside each line.
					if (!string.IsNullOrEmpty(statusMessage))
					{
						msgList = statusMessage.Split('\n');

						if (msgList.Length > MAX_STATUS_MESSAGE_NUMBER)
						{
							Array.Resize(ref msgList, MAX_STATUS_MESSAGE_NUMBER);
							statusMessage = string.Join("\n", msgList);
						}
					}

					// The resource text is a format string: {0} gets a newline and {1} the status
					// text, and null status text gives an empty string. A missing key makes
					// FindResource throw, which the catch below swallows, so nothing is shown.
					string message = string.Format(
						(string)Application.Current.FindResource(msgCode.ToString())
						,"\n", statusMessage);

					MessageBoxButton msgButton;
					// Only the five listed codes get Yes/No; every other code gets OK.
					switch (msgCode)
					{
						// Yes-No
						case MessageCode.Error_ConnectionDestinationNotSafe:
						case MessageCode.Information_ConfirmDelete:
						case MessageCode.Information_AdminConflict:
						case MessageCode.Information_SelectWithoutSavingAndCancel:
						case MessageCode.Information_ReloadWithoutSavingAndCancel:
							msgButton = MessageBoxButton.YesNo; 
							break;
						// OK
						default:
							msgButton = MessageBoxButton.OK;
							break; 
					}
					MessageBoxImage msgImage = MessageBoxImage.None;
					// The icon comes from the enum name's prefix; a code with none of the three
					// prefixes gets no icon.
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
					switch (msgCode)
					{
						// モードレス
						case MessageCode.Warning_InvalidSettings:
							// The modeless box returns no result, so this code always returns
							// None.
							msgBoxEx.ShowModeless(message, msgButton, msgImage);
							break;
						// 最前面に表示
						case MessageCode.Warning_CloseWithoutSaving:
						case MessageCode.Warning_UrgedRestart:
						case MessageCode.Information_RecommendCreatingPanorama:
						case MessageCode.Warning_ImageFlip:
						case MessageCode.Warning_PasswordChanged:
							result = msgBoxEx.ShowTopMost(message, msgButton, msgImage);
							break;
						// 通常
						default:
							result = msgBoxEx.Show(message, msgButton, msgImage);
							break;
					}
				}
				catch (Exception)
				{
				}
			}
			return result;
		}

		/// <summary>
		/// 指定したメッセージコードのメッセージに例外情報を加えて表示する
		/// </summary>
		/// <param name="msgBoxEx"> メッセージ表示オブジェクト </param>
		/// <param name="msgCode"> メッセージコード </param>
		/// <param name="errorInfo"> エラー情報 </param>
		public static void ShowMessageWithErrorInfo(MessageBoxEx msgBoxEx, MessageCode msgCode, string errorInfo)
		{
			// Unlike ShowMessage, this does not reject MessageCode.None. Only {0} is filled, and
			// errorInfo is passed to ShowExcept separately.
			if (msgBoxEx != null)
			{
				try
				{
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
					msgBoxEx.ShowExcept(
						string.Format((string)Application.Current.FindResource(msgCode.ToString()), "\n"),
						msgImage, errorInfo);
				}
				catch
				{
				}
			}
		}

		/// <summary>
		/// MessageCodeの定義と同順のメッセージリスト（＋種別ごとの方法で表示される）
		/// </summary>
		/// <param name="messageList"> メッセージ一覧配列 </param>
		/// <param name="statusMessageList"> ステータスメッセージ配列 </param>
		public static void GetMessageList(out string[] messageList, out string[] statusMessageList)
		{
			// There is no catch here, so a missing resource key throws to the caller.
			// messageList[i] belongs to MessageCode value i+1, because None is skipped.
			messageList = null;
			statusMessageList = null;
			System.Collections.ArrayList list = new System.Collections.ArrayList();
			foreach (MaskMessageBox.MessageCode t in Enum.GetValues(typeof(MaskMessageBox.MessageCode)))
			{
				if (t.ToString() != MessageCode.None.ToString())
				{
					list.Add((string)Application.Current.FindResource(t.ToString()));
				}
			}
			messageList = (string[])list.ToArray(typeof(string));
			
			System.Collections.ArrayList slist = new System.Collections.ArrayList();
			foreach (MaskMessageBox.StatusMessageCode t in Enum.GetValues(typeof(MaskMessageBox.StatusMessageCode)))
			{
				slist.Add((string)Application.Current.FindResource(t.ToString()));
			}
			statusMessageList = (string[])slist.ToArray(typeof(string));
		}

		//int ver
		/// <summary>
		/// 指定したメッセージコードのメッセージを表示する
		/// </summary>
		/// <param name="msgBoxEx"> メッセージ表示オブジェクト </param>
		/// <param name="msgCode"> メッセージコード </param>
		/// <param name="statusMessage"> 状況メッセージ </param>
		/// <returns> メッセージウィンドウの結果 </returns>
		public static MessageBoxResult ShowMessage(MessageBoxEx msgBoxEx, int msgCode, string statusMessage)
		{
			// Error_Other always returns OK, whatever the user does in the box. Any other integer
			// is cast without a range check; an undefined number has no matching resource, so
			// nothing is shown and the result is None.
			if (msgCode == (int)MessageCode.Error_Other)
			{
				MaskMessageBox.ShowMessageWithErrorInfo(msgBoxEx
					, (MessageCode)msgCode
					, statusMessage);
				return MessageBoxResult.OK;
			}
			return MaskMessageBox.ShowMessage(msgBoxEx, (MessageCode)msgCode, statusMessage);
		}
	}
}
