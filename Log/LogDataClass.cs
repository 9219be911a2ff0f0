using System;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;

namespace Selnevel.AdminTool.Log
{
	/// <summary>
	/// 比较(错误)代码 的比较
	/// </summary>
	public class CodeComparer
		: IComparer<LogData>
	{
		/// <summary>
		/// 比较(错误)代码
		/// </summary>
		/// <param name="x">比较元素</param>
		/// <param name="y">与比较元素比较</param>
		/// <returns>
		/// 0 : x == y, 
		/// -1 : x &lt; y，
		/// 1 : x &gt; y
		/// </returns>
		public int Compare(LogData x, LogData y)
		{
			// Lines without a code sort after all lines with one.
			if (0 == x.LogCode.Length && 0 == y.LogCode.Length)
			{
				return 0;
			}
			
			if (0 == x.LogCode.Length)
			{
				return 1;
			}
			if (0 == y.LogCode.Length)
			{
				return -1;
			}

			return x.LogCode.CompareTo(y.LogCode);
		}
	}

	/// <summary>
	/// 日付时间排序
	/// </summary>
	public class DateAndTimeComparer : IComparer<LogData>
	{
		/// <summary>
		/// 比较日付时间
		/// </summary>
		/// <param name="x">比较元素</param>
		/// <param name="y">与比较元素比较</param>
		/// <returns>
		/// 0 : x == y, 
		/// -1 : x &lt; y，
		/// 1 : x &gt; y
		/// </returns>
		public int Compare(LogData x, LogData y)
		{
			string strX = x.LogDateAndTime;
			string strY = y.LogDateAndTime;

			// Times are passed by ref, so the strings compared are the ones these calls leave.
			// Unreadable times sort last.
			bool isTimeXOK = LogUtility.IsCorrectTimeFormat(ref strX);
			bool isTimeYOK = LogUtility.IsCorrectTimeFormat(ref strY);

			if (!isTimeXOK && !isTimeYOK)
			{
				return 0;
			}
			
			if (!isTimeXOK)
			{
				return 1;
			}

			if (!isTimeYOK)
			{
				return -1;
			}

			return strX.CompareTo(strY);
    }
	}

	/// <summary>
	/// 比较错误信息
	/// </summary>
	public class MessageComparer
		: IComparer<LogData>
	{
		/// <summary>
		/// 比较错误信息
		/// </summary>
		/// <param name="x">comparison object x</param>
		/// <param name="y">comparison object y</param>
		/// <returns>comparison result</returns>
		public int Compare(LogData x, LogData y)
		{
			// x.LogMessage must not be null. The constructor sets it to empty.
			return x.LogMessage.CompareTo(y.LogMessage);
		}
	}

	/// <summary>
	/// LogData class
	/// </summary>
	public class LogData
	{
		#region Enum
		/// <summary>
		/// Enumerate of log data
		/// </summary>
		public enum LogDataSize
		{
			/// <summary>
			/// Character counts: a 4-character code and a 15-character time such as "--- --
			/// --:--:--". SizeMsg bounds a local file line.
			/// </summary>
			SizeCode = 4,
			SizeTime = 15,
			SizeMsg = 1024,
			SizeMonth = 3
		}
		#endregion

		#region Behavior
		/// <summary>
		/// 错误代码
		/// </summary>
		public string LogCode
		{
			get;
			set;
		}

		/// <summary>
		/// 错误レベル
		/// </summary>
		public string LogLevel
		{
			get;
			set;
		}

		/// <summary>
		/// 日付与时间
		/// </summary>
		public string LogDateAndTime
		{
			get;
			set;
		}

		/// <summary>
		/// 错误信息
		/// </summary>
		public string LogMessage
		{
			get;
			set;
		}

		/// <summary>
		/// 图标数据
		/// </summary>
		public DataTemplate IconResource
		{
			get;
			set;
		}

		/// <summary>
		/// 图标类型名
		/// </summary>
		public string IconResourceName
		{
			get;
			set;
		}
		#endregion

		#region Member
		/// <summary>
		/// 日志信息1 行
		/// </summary>
		private string logCode = string.Empty;
		#endregion

		#region Method
		/// <summary>
		/// 构造函数
		/// </summary>
		public LogData()
		{
			LogCode = string.Empty;
			LogLevel = "Undef";
			LogDateAndTime = string.Empty;
			LogMessage = string.Empty;
			IconResource = null;
		}

		/// <summary>
		/// 处理从装置取得的log信息(1行)
		/// </summary>
		/// <param name="strLine">Data string</param>
		public void ProcessDownloadedLogDataLine(string strLine)
		{
			string strTemp = string.Empty;
			// 21 = 15 time characters + "(" + 4 code characters + ")". A shorter line cannot hold
			// both, so it is kept whole as the message.
			if ( strLine.TrimEnd(new char[] { ' ', '\t' }).Length < 21)
			{
				LogCode = string.Empty;
				LogDateAndTime = string.Empty;
				LogMessage = strLine;
			}
			else
			{
				strTemp = strLine.TrimEnd(new char[] { ' ', '\t' });
				// The code is the 4 characters inside a trailing "(....)": '(' at Length - 6 and
				// ')' last. Those 6 characters are then cut off the text.
				if ((strTemp[strTemp.Length - (int)LogData.LogDataSize.SizeCode - 2] != '(')
						|| (strTemp[strTemp.Length - 1] != ')'))
				{
					LogCode = string.Empty;
				}
				else
				{
					LogCode = strTemp.Substring(
												strTemp.Length
													- ((int)LogData.LogDataSize.SizeCode + 2)
													+ 1,
													(int)LogData.LogDataSize.SizeCode);

					strTemp = strTemp.Substring(0, 
												strTemp.Length
													- ((int)LogData.LogDataSize.SizeCode + 2));
				}

				string logTime = string.Empty;
				int locIndex = 0;
				// strTemp is at least 15 long here: 21 minus the 6 removed, or 21 or more when no
				// code was cut. So this Substring cannot overrun.
				logTime = strTemp.Substring(0, (int)LogData.LogDataSize.SizeTime);

				if (!LogUtility.IsCorrectTimeFormat(ref logTime))
				{
					LogDateAndTime = string.Empty;
					LogMessage = strTemp;

					// The dash placeholder means the line has no time, but its message is still
					// extracted. Other unreadable times keep the whole text as the message.
					if (strTemp.Substring(0, (int)LogData.LogDataSize.SizeTime).Equals("--- -- --:--:--"))
					{
						// The search starts at 16 to skip the timestamp's own colons (0-14) and
						// the separator (15). For "--- -- --:--:-- app: hello" the colon is at 19
						// and the message starts at 21: "hello".
						locIndex = strTemp.IndexOf(':', Math.Min(16, strTemp.Length));
						if (locIndex < 0)
						{
							LogMessage = strTemp.Substring(Math.Min(16, strTemp.Length));
						}
						
						else if (locIndex + 2 >= strTemp.Length)
						{
							// The colon is at or near the end, so the message is everything after
							// the separator, i.e. Substring(16, Length - 16).
							LogMessage = strTemp.Substring(16, strTemp.Length - 15 - 1);
						}

						else
						{
							LogMessage = strTemp.Substring(locIndex + 2, strTemp.Length - locIndex - 2);
						}
					}

				}
				else
				{
					LogDateAndTime = strTemp.Substring(0, (int)LogData.LogDataSize.SizeTime);
					locIndex = strTemp.IndexOf(':', Math.Min(16, strTemp.Length));
					if (locIndex < 0)
					{
						LogMessage = strTemp.Substring(Math.Min(16, strTemp.Length));
					}
					else if (locIndex + 2 >= strTemp.Length)
					{
						LogMessage = strTemp.Substring(16, strTemp.Length - 15 - 1);
					}
					else
					{
						LogMessage = strTemp.Substring(locIndex + 2, strTemp.Length - locIndex - 2);
					}
				}
			}

			string logLevel = string.Empty;
			string iconSourceName = string.Empty;
			// Level and icon come only from the code. A line without a 4-character code gets
			// "Undef".
			GetLogLevelAndIcon(LogCode, ref logLevel, ref iconSourceName);

			LogLevel = logLevel;
			IconResourceName = iconSourceName;
		}

		/// <summary>
		/// 处理本地log信息(1行)
		/// </summary>
		/// <param name="strLine">data string</param>
		/// <param name="errCode">error code</param>
		/// <returns>if return true then this method is run success</returns>
		public bool ProcessLocalFileLogDataLine(string strLine, ref LogMessageBox.MessageCode errCode)
		{
			string strTemp = string.Empty;

			// Longest accepted line: 4 + 3 + 15 + 1024 + 5 = 1051 characters. Expected layout:
			// code, level, time and message separated by tabs.
			if (strLine.Length >
					((int)LogData.LogDataSize.SizeCode
							+ 3	// the level ("Inf", "War" or "Err")
							+ (int)LogData.LogDataSize.SizeTime
							+ (int)LogData.LogDataSize.SizeMsg
							+ 5))	// 4 times \t and the end of the string
			{
				errCode = LogMessageBox.MessageCode.Warning_LVFileFormatInvalid;
				return false;
			}
			
			int locTab = strLine.IndexOf('\t', 0);
			if (locTab == -1)
			{
				errCode = LogMessageBox.MessageCode.Warning_LVFileFormatInvalid;
				return false;
			}
			
			// The code is taken only if the first field is exactly 4 characters. Otherwise LogCode
			// keeps its previous value, which is empty for a new LogData.
			if (locTab == (int)LogData.LogDataSize.SizeCode)
			{
				LogCode = strLine.Substring(0, (int)LogData.LogDataSize.SizeCode);
			}

			int locTab2 = strLine.IndexOf('\t', locTab + 1);
			if (locTab2 == -1)
			{
				errCode = LogMessageBox.MessageCode.Warning_LVFileFormatInvalid;
				return false;
			}
			LogLevel = strLine.Substring(locTab + 1, locTab2 - (locTab + 1));

			// Any other level text is kept as is but gets no icon.
			switch (LogLevel)
			{
				case "Inf":
					IconResourceName = "Icon_LogInfo";
					break;
				case "War":
					IconResourceName = "Icon_LogWarning";
					break;
				case "Err":
					IconResourceName = "Icon_LogError";
					break;
				default:
					IconResourceName = string.Empty;
					break;
			}

			int locTab3 = strLine.IndexOf('\t', locTab2 + 1);
			if (locTab3 == -1)
			{
				errCode = LogMessageBox.MessageCode.Warning_LVFileFormatInvalid;
				return false;
			}
			// As with the code, a time field that is not exactly 15 characters leaves
			// LogDateAndTime unchanged.
			if (locTab3 - (locTab2 + 1) == (int)LogData.LogDataSize.SizeTime)
			{
				LogDateAndTime = strLine.Substring(locTab2 + 1, (int)LogData.LogDataSize.SizeTime);
			}

			strTemp = string.Empty;

			// Everything after the third tab, including any further tabs, becomes the message.
			LogMessage = strLine.Substring(locTab3 + 1, strLine.Length - locTab3 - 1);

			// errCode is left unchanged on success.
			return true;
		}

		/// <summary>
		/// Get log level and icon source name by log code
		/// </summary>
		/// <param name="logCode">log code</param>
		/// <param name="logLevel">out : log level</param>
		/// <param name="iconSourceName">out : log icon source name</param>
		private void GetLogLevelAndIcon(
						string logCode,
						ref string logLevel,
						ref string iconSourceName
		)
		{
			// The level comes from the code's second character: '1'-'2' is a warning, '3'-'5' an
			// error, anything else information. For example, "E102" gives "War". For codes of
			// other lengths the icon name is left as passed in.
			if ((int)LogData.LogDataSize.SizeCode == logCode.Length)
			{
				switch (logCode[1])
				{
					case '1':
					case '2':
						logLevel = "War";	// LogLevelWarning;
						iconSourceName = "Icon_LogWarning";
						break;
					case '3':
					case '4':
					case '5':
						logLevel = "Err";	// LogLevelError;
						iconSourceName = "Icon_LogError";
						break;
					default:
						logLevel = "Inf";	// LogLevelInformation;
						iconSourceName = "Icon_LogInfo";
						break;
				}
			}
			else
			{
				logLevel = "Undef";	// LogLevelUndefine;
			}
		}
		#endregion
	}
}
