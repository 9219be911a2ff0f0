/*
 * Turns compact digit-only timestamps into DateTime values by slicing fixed character positions
 * and passing the numbers to the DateTime constructor. The one-argument overload reads a single
 * string at hour or second precision, and the two-argument overload reads a separate date string
 * and time string. Neither overload checks for digits itself: a non-numeric slice makes int.Parse
 * throw, and an impossible value such as month 13 makes the DateTime constructor throw.
 */
using System;

namespace Selnevel.RecordedVideoUtility.Logic.Util
{
    /// <summary>
    /// 日時文字列の変換クラス
    /// </summary>
    class DateTimeUtility
    {
        /// <summary>
        /// yyyyMMddHH または yyyyMMddHHmmss 形式の文字列を日時に変換する
        /// </summary>
        /// <param name="timeStr">日時文字列</param>
        /// <returns>日時</returns>
        public static DateTime Parse(string timeStr)
        {
            if (string.IsNullOrEmpty(timeStr))
            {
                throw new ArgumentNullException("timeStr is null or empty.");
            }

            // Length alone selects the layout. With 10 characters, minutes and seconds are zero,
            // so "2011051713" becomes 2011-05-17 13:00:00. With 14 characters, minutes and seconds
            // are read too, so "20110517131530" becomes 13:15:30.
            switch (timeStr.Length)
            {
                case 10:
                    return new DateTime(int.Parse(timeStr.Substring(0, 4)),
                                        int.Parse(timeStr.Substring(4, 2)),
                                        int.Parse(timeStr.Substring(6, 2)),
                                        int.Parse(timeStr.Substring(8, 2)),
                                        0,
                                        0);
                case 14:
                    return new DateTime(int.Parse(timeStr.Substring(0, 4)),
                                        int.Parse(timeStr.Substring(4, 2)),
                                        int.Parse(timeStr.Substring(6, 2)),
                                        int.Parse(timeStr.Substring(8, 2)),
                                        int.Parse(timeStr.Substring(10, 2)),
                                        int.Parse(timeStr.Substring(12, 2)));
                default:
                    throw new ArgumentOutOfRangeException("timeStr length is not 10 or 14.");
            }
        }

        /// <summary>
        /// yyyyMMdd 形式の日付と HHmmss 形式の時刻を日時に変換する
        /// </summary>
        /// <param name="dateStr">日付文字列</param>
        /// <param name="timeStr">時刻文字列</param>
        /// <returns>日時</returns>
        public static DateTime Parse(string dateStr, string timeStr)
        {
            if (string.IsNullOrEmpty(dateStr) || string.IsNullOrEmpty(timeStr))
            {
                throw new ArgumentNullException("dateStr & timeStr is null or empty.");
            }

            // Both lengths are checked before any slicing. So "20110517" with "131500" yields
            // 2011-05-17 13:15:00, while a string of the wrong length is rejected here instead of
            // failing inside Substring.
            if (dateStr.Length != 8)
            {
                throw new ArgumentOutOfRangeException("timeStr length is not 10 or 14.");
            }

            if (timeStr.Length != 6)
            {
                throw new ArgumentOutOfRangeException("timeStr length is not 10 or 14.");
            }

            return new DateTime(int.Parse(dateStr.Substring(0, 4)),
                                int.Parse(dateStr.Substring(4, 2)),
                                int.Parse(dateStr.Substring(6, 2)),
                                int.Parse(timeStr.Substring(0, 2)),
                                int.Parse(timeStr.Substring(2, 2)),
                                int.Parse(timeStr.Substring(4, 2)));
        }
    }
}
