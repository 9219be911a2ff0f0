/*
 * Holds the current search text and case flag, and tests one log entry against them: first the
 * code, then the message, then a reformatted timestamp. The timestamp is rebuilt with
 * LogUtility.MakeMonthsTable into the same "MM/DD HH:MM:SS" shape that
 * LogUtility.IsCorrectTimeFormat produces, so a numeric date typed by the user can match.
 */
using System;
using System.Collections;
using System.Text;

namespace Selnevel.AdminTool.Log
{
    /// <summary>
    /// 検索情報を保持するクラスです。
    /// </summary>
    public class SearchInfo
    {
        /// <summary>
        /// 検索文字列を取得または設定します。
        /// </summary>
        public string SearchStr
        {
            get;
            set;
        }

        /// <summary>
        /// 大文字小文字の識別をするかどうか
        /// </summary>
        public bool MatchCase
        {
            get;
            set;
        }

        /// <summary>
        /// コンストラクタです。
        /// </summary>
        public SearchInfo()
        {
            // Empty defaults keep the Contains calls below from receiving a null search string; an
            // empty SearchStr makes the code check succeed for any non-null code.
            SearchStr = string.Empty;
            MatchCase = false;
        }

        /// <summary>
        /// ログ情報に検索文字列が含まれているか
        /// </summary>
        /// <param name="logData">ログ情報（ログコード、ログ時間、ログメッセージ）</param>
        /// <returns>ｔｒｕｅ：含まれている；ｆａｌｓｅ：含まれていない</returns>
        public bool IsSucceedSearchInLog(LogData logData)
        {
            string lowerSearchStr = string.Empty;
            string lowerLogCode = string.Empty;
            string lowerLogTime = string.Empty;
            string lowerLogMessage = string.Empty;

            try
            {
                // 大文字／小文字を区別しない場合
                if (!MatchCase)
                {
                    // Lowercasing both the search text and the fields turns the Contains calls
                    // into case-insensitive matches.
                    lowerSearchStr = SearchStr.ToLower();
                    lowerLogCode = logData.LogCode.ToLower();
                    lowerLogTime = logData.LogDateAndTime.ToLower();
                    lowerLogMessage = logData.LogMessage.ToLower();
                }
                else
                {
                    lowerSearchStr = SearchStr;
                    lowerLogCode = logData.LogCode;
                    lowerLogTime = logData.LogDateAndTime;
                    lowerLogMessage = logData.LogMessage;
                }
                //1. ログコードに検索文字列が含まれていたら、true
                if (lowerLogCode.Contains(lowerSearchStr))
                {
                    return true;
                }

                //2. ログメッセージに検索文字列が含まれていたら、true
                if (lowerLogMessage.Contains(lowerSearchStr))
                {
                    return true;
                }

                //3. ログ時間部分
                if ((SearchStr.Length < 15) && !logData.LogDateAndTime.Equals(string.Empty))
                {
                    StringBuilder logTimeStrBuilder = new StringBuilder();
                    //   3.1. 文字列検索用にログ時間を変換します。例：Nov/28 22:27:54.7710
                    string logTimeStrKey = logData.LogDateAndTime.Substring(0, (int)LogData.LogDataSize.SizeMonth);
                    Hashtable monthsTable = new Hashtable();
                    LogUtility.MakeMonthsTable(ref monthsTable);
                    // The month lookup uses the raw timestamp, so it is case-sensitive. An unknown
                    // month leaves the month part empty, giving a 12-character string that starts
                    // with "/".
                    if (monthsTable.ContainsKey(logTimeStrKey))
                    {
                        logTimeStrKey = monthsTable[logTimeStrKey].ToString();
                    }
                    else
                    {
                        logTimeStrKey = string.Empty;
                    }
                    logTimeStrBuilder.Append(logTimeStrKey);
                    logTimeStrBuilder.Append("/");
                    //   3.2.「/09」、　「/1」、　「/22」　このようの場合のフォーマットを修正する
                    if (logData.LogDateAndTime[4] < '0' || logData.LogDateAndTime[4] > '9')
                    {
                        logTimeStrBuilder.Append("0");
                        logTimeStrBuilder.Append(logData.LogDateAndTime.Substring(5, 10));
                    }
                    else
                    {
                        logTimeStrBuilder.Append(logData.LogDateAndTime.Substring(4, 11));
                    }

                    //   3.3. ログ時間部分には検索文字列が含まれていたら、true
                    if (logTimeStrBuilder.ToString().Contains(lowerSearchStr))
                    {
                        return true;
                    }
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }

            // Reached only when none of the three parts contains the search text.
            return false;
        }

    }
}
