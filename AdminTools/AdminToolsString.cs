/*
 * Resolves a display string by combining a base key with the current display language and looking
 * the result up in the running App's resources. On first use the language comes from the UI
 * thread's culture and is replaced by English when it is not one of six supported two-letter
 * codes; the choice is stored back on the App, so later calls reuse it.
 */
using System;
using System.Threading;
using System.Windows;

namespace Selnevel.AdminTool.AdminTools
{
    /// <summary>
    /// AdminToolsの表示文字列を取得する
    /// </summary>
    public class AdminToolsString
    {
        /// <summary>対応している表示言語</summary>
        private static readonly string[] SupportedCultures = { "ja", "en", "fr", "it", "de", "es" };

        /// <summary>
        /// 表示言語に応じた文字列をリソースから取得する
        /// </summary>
        /// <param name="key">文字列のキー</param>
        /// <returns>表示言語の文字列(アプリケーションが無い場合は空文字)</returns>
        public static string GetString(string key)
        {
            // Without a running WPF application there are no resources to search, so an empty
            // string is returned.
            if (Application.Current != null)
            {
                App app = (App)Application.Current;

                // 表示言語が未設定の場合はOSの言語を使用する
                if (string.IsNullOrEmpty(app.DisplayCulture))
                {
                    app.DisplayCulture = Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName;
                }

                // 未対応の言語の場合は英語にする
                if (!IsSupportedCulture(app.DisplayCulture))
                {
                    app.DisplayCulture = "en";
                }

                string keyFormat = (string)app.FindResource("Other_KeyFormat");
                // Other_KeyFormat supplies the pattern: for key Error_Other and language "de" the
                // format arguments are ("Error_Other", "DE"); FindResource throws if the combined
                // key is absent.
                return (string)app.FindResource(string.Format(keyFormat, key, app.DisplayCulture.ToUpper()));
            }

            return string.Empty;
        }

        /// <summary>
        /// 対応している表示言語か判定する
        /// </summary>
        /// <param name="culture">表示言語</param>
        /// <returns>対応している場合はtrue</returns>
        private static bool IsSupportedCulture(string culture)
        {
            foreach (string supported in SupportedCultures)
            {
                // The comparison ignores case, so a stored "EN" also counts as supported.
                if (culture.Equals(supported, StringComparison.CurrentCultureIgnoreCase))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
