/*
 * Validates a log timestamp whose first characters are an English month abbreviation followed by
 * day, hour, minute and second fields at fixed offsets. On success it rewrites the timestamp as a
 * zero-padded "MM/DD HH:MM:SS" string. MakeMonthsTable supplies the abbreviation-to-number lookup,
 * which both this class and SearchInfo fill into a new Hashtable on each call.
 */
using System;
using System.Collections;
using System.Text;

namespace Selnevel.AdminTool.Log
{
    /// <summary>
    /// ログ関連のメソドとプロパティを定義しているユーティリティクラス
    /// </summary>
    public class LogUtility
    {
        /// <summary>
        /// 指定したログデータ文字列ﾌｫｰﾏｯﾄが不正か
        /// </summary>
        /// <param name="timeStr">ログ時間文字列</param>
        /// <returns>ｔｒｕｅ：正常ﾌｫｰﾏｯﾄ;ｆａｌｓｅ：不正ﾌｫｰﾏｯﾄ</returns>
        public static bool IsCorrectTimeFormat(ref string timeStr)
        {
            string month = string.Empty;
            string day = string.Empty;
            string hour = string.Empty;
            string minute = string.Empty;
            string second = string.Empty;
            // The Substring calls below read characters 0 through 14, so shorter input would throw
            // there instead of returning false.
            if (timeStr.Length < (int)LogData.LogDataSize.SizeTime)
            {
                return false;
            }

            //1.月変換
            month = timeStr.Substring(0, (int)LogData.LogDataSize.SizeMonth);
            // A fresh table is built on every call, and its keys are case-sensitive, so "nov" or
            // "NOV" is rejected.
            Hashtable monthsTable = new Hashtable();
            MakeMonthsTable(ref monthsTable);
            if (monthsTable.ContainsKey(month))
            {
                month = monthsTable[month].ToString();
            }
            else
            {
                return false;
            }

            //2.日付
            day = timeStr.Substring(4, 2).Trim(' ');
            //2-1.0-9のチェック
            for (int i = 0; i < day.Length; i++)
            {
                // Each field is two characters with spaces trimmed, so " 5" becomes "5". Any
                // non-digit that remains, such as a separator at the wrong offset, rejects the
                // whole string.
                if (day[i] < '0' || day[i] > '9')
                {
                    return false;
                }
            }

            //2-3.1以上のチェック
            int iDay = int.Parse(day);
            // A day of zero is rejected here, whereas hour, minute and second accept "0" or "00".
            if (iDay < 1)
            {
                return false;
            }
            //2-4. 日が１代の場合
            if (day.Length == 1)
            {
                // Padding to two digits is what makes the later string comparisons behave
                // numerically: "05" against "31" orders like 5 against 31, but "5" against "31"
                // would not.
                day = day.PadLeft(2, '0');
            }

            //3.hour
            hour = timeStr.Substring(7, 2).Trim(' ');
            //3-1.0-9のチェック
            for (int i = 0; i < hour.Length; i++)
            {
                if (hour[i] < '0' || hour[i] > '9')
                {
                    return false;
                }
            }
            //3-3. 時が１代の場合
            if (hour.Length == 1)
            {
                hour = hour.PadLeft(2, '0');
            }


            //4.minute
            minute = timeStr.Substring(10, 2).Trim(' ');
            //4-1.0-9のチェック
            for (int i = 0; i < minute.Length; i++)
            {
                if (minute[i] < '0' || minute[i] > '9')
                {
                    return false;
                }
            }
            //4-3. 分が１代の場合
            if (minute.Length == 1)
            {
                minute = minute.PadLeft(2, '0');
            }


            //5.second
            second = timeStr.Substring(13, 2).Trim(' ');
            //5-1.0-9のチェック
            for (int i = 0; i < second.Length; i++)
            {
                if (second[i] < '0' || second[i] > '9')
                {
                    return false;
                }
            }
            //5-3. 秒が１代の場合
            if (second.Length == 1)
            {
                second = second.PadLeft(2, '0');
            }
            //月によって、日数を判断
            string maxDay = string.Empty;
            // February always allows 29 because no year is available. Every value the table yields
            // matches a case, so maxDay is never left empty.
            switch (month)
            {
                case "01":
                case "03":
                case "05":
                case "07":
                case "08":
                case "10":
                case "12":
                    maxDay = "31";
                    break;
                case "04":
                case "06":
                case "09":
                case "11":
                    maxDay = "30";
                    break;
                case "02":
                    maxDay = "29";
                    break;
                default:
                    break;
            }
            string maxHourString = "23";
            string maxAndMinSecond = "59";
            // All operands are two-digit strings, so string order equals numeric order. For
            // example, "Apr 31" gives day "31" above maxDay "30" and fails, and hour "24" above
            // "23" fails.
            if ((day.CompareTo(maxDay) > 0) || (hour.CompareTo(maxHourString) > 0) || (minute.CompareTo(maxAndMinSecond) > 0) || (second.CompareTo(maxAndMinSecond) > 0))
            {
                return false;
            }
            StringBuilder retTimeStr = new StringBuilder();
            retTimeStr.Append(month);
            retTimeStr.Append("/");
            retTimeStr.Append(day.PadLeft(2, '0'));
            retTimeStr.Append(" ");
            retTimeStr.Append(hour);
            retTimeStr.Append(":");
            retTimeStr.Append(minute);
            retTimeStr.Append(":");
            retTimeStr.Append(second);
            // timeStr is replaced only on success, so every false return leaves the caller's
            // string unchanged. For example, input starting "Nov  5 09:03:07" becomes "11/05
            // 09:03:07".
            timeStr = retTimeStr.ToString();
            return true;
        }

        /// <summary>
        /// 月を対応する数字に変換するハッシュテーブルを作成します
        /// </summary>
        public static void MakeMonthsTable(ref Hashtable monthsTable)
        {
            // Hashtable.Add throws on an existing key, so the table passed in must not already
            // hold these abbreviations; both callers pass a new one.
            monthsTable.Add("Jan", "01");
            monthsTable.Add("Feb", "02");
            monthsTable.Add("Mar", "03");
            monthsTable.Add("Apr", "04");
            monthsTable.Add("May", "05");
            monthsTable.Add("Jun", "06");
            monthsTable.Add("Jul", "07");
            monthsTable.Add("Aug", "08");
            monthsTable.Add("Sep", "09");
            monthsTable.Add("Oct", "10");
            monthsTable.Add("Nov", "11");
            monthsTable.Add("Dec", "12");
        }
    }

}
