/*
 * Displays a minimum and maximum as label text built from the application resource
 * Other_RengeLabelFormat, and reads the numbers back by splitting that same text. SetRenge writes
 * Content, GetRengeString splits it into two value strings, and GetRenge parses them. Min and Max
 * call GetRenge on every read, so the label's current text is the only stored state.
 */
using System;
using System.Windows.Controls;
using Selnevel.Common.Tools;

namespace Selnevel.AdminTool.Mask
{
    /// <summary>
    /// 入力範囲を表示するラベル
    /// </summary>
    public class RengeLabel : System.Windows.Controls.Label
    {
        /// <summary>
        /// 範囲（最小値）
        /// </summary>
        public double Min
        {
            get
            {
                double min, max;
                // NaN means the text could not be split or parsed.
                if (this.GetRenge(out min, out max))
                {
                    return min;
                }
                return Double.NaN;
            }
        }

        /// <summary>
        /// 範囲（最大値）
        /// </summary>
        public double Max
        {
            get
            {
                double min, max;
                if (this.GetRenge(out min, out max))
                {
                    return max;
                }
                return Double.NaN;
            }
        }

        /// <summary>
        /// 入力していいのは整数かどうか
        /// </summary>
        public bool IsOnlyInteger { get; set; }

        /// <summary>
        /// 入力範囲をセットする関数
        /// </summary>
        /// <param name="min">範囲（最小値）</param>
        /// <param name="max">範囲（最大値）</param>
        /// <returns>成功ならTrueを返す関数</returns>
        public bool SetRenge(double min, double max)
        {

            try
            {
                string format = (string)System.Windows.Application.Current.FindResource("Other_RengeLabelFormat");
                var minStr = string.Empty;
                var maxStr = string.Empty;

                // An empty string stands for NaN, so a range with a missing bound writes text that
                // GetRengeString later rejects because only one value remains.
                if(IsOnlyInteger)
                {
                    // In integer mode the "0" format rounds to a whole number, while GetRenge
                    // floors when reading back.
                    minStr = double.IsNaN(min) ? string.Empty : min.ToString("0");
                    maxStr = double.IsNaN(max) ? string.Empty : max.ToString("0");
                }
                else
                {
                    minStr = double.IsNaN(min) ? "" : DoubleForVBAdminTools.ConvertString(min, true);
                    maxStr = double.IsNaN(max) ? "" : DoubleForVBAdminTools.ConvertString(max, true);
                }

                // Content changes only when formatting succeeds. A missing resource or a failed
                // format is caught, false is returned and the old text is kept.
                this.Content = string.Format(format, minStr, maxStr);
                return true;
            }
            catch
            {
                // nuthing to do
            }
            return false;
        }

        /// <summary>
        /// 入力範囲を取得する関数
        /// </summary>
        /// <param name="min">範囲（最小値）</param>
        /// <param name="max">範囲（最大値）</param>
        /// <returns>成功したらTrueを返す関数</returns>
        public bool GetRenge(out double min, out double max)
        {
            min = double.NaN;
            max = double.NaN;

            string tmpMin = "";
            string tmpMax = "";
            if (!GetRengeString(out tmpMin, out tmpMax))
            {
                return false;
            }

            try
            {
                // If parsing max throws, min already holds its parsed value while false is
                // returned, so callers should check the return value rather than the outputs.
                min = DoubleForVBAdminTools.Parse(tmpMin);
                max = DoubleForVBAdminTools.Parse(tmpMax);
                // Converting to the display string and parsing again makes the returned values
                // match what the label would show for them.
                min = DoubleForVBAdminTools.Parse(DoubleForVBAdminTools.ConvertString(min, true));
                max = DoubleForVBAdminTools.Parse(DoubleForVBAdminTools.ConvertString(max, true));

                if (IsOnlyInteger)
                {
                    // Floor, not rounding: text "2.9" reads back as 2.
                    min = Math.Floor(min);
                    max = Math.Floor(max);
                }

                return true;
            }
            catch
            {
                // 変換できなかったら、何もせずPass
            }

            return false;
        }

        /// <summary>
        /// 入力範囲を取得する関数
        /// </summary>
        /// <param name="min">範囲（最小値）文字列</param>
        /// <param name="max">範囲（最大値）文字列</param>
        /// <returns></returns>
        public bool GetRengeString(out string min, out string max)
        {
            min = string.Empty;
            max = string.Empty;
            try
            {
                string format = (string)System.Windows.Application.Current.FindResource("Other_RengeLabelFormat");

                // Filling both placeholders with empty strings leaves only the format's literal
                // text, which supplies the separators.
                string basestr = string.Format(format, "", "");

                // The separators are the first character, the middle text and the last character.
                // For a format like "[{0}~{1}]" they are "[", "~" and "]". The literal text must
                // be at least two characters long, otherwise Substring throws and false is
                // returned.
                string[] segStr = { basestr.Substring(0, 1), basestr.Substring(1, basestr.Length - 2), basestr.Substring(basestr.Length - 1) };

                // Empty pieces are dropped, so exactly two non-empty values are required.
                // Non-string or null Content, an empty bound, or a value containing a separator
                // all end in false.
                string[] values = ((string)this.Content).Split(segStr, StringSplitOptions.RemoveEmptyEntries);
                if (values.Length != 2)
                {
                    return false;
                }

                min = values[0];
                max = values[1];

                return true;
            }
            catch
            {
                // 取得できなかった場合はPass
            }

            return false;
        }
    }
}
