/*
 * Collects static helpers used across the utility. They read and write the download folder in the
 * registry, build per-recording folder names from IndexData, look up WPF resource strings, load
 * JPEG files into a BitmapImage, rebuild the recording ListView while keeping its selection, and
 * wrap the H.264 decoder download and loading. Several helpers swallow exceptions and return an
 * empty string, false or a minimum date instead of throwing. The decoder wrappers share one static
 * downloader and a loaded flag, so LoadDecLib and FreeDecLib work as a pair. Folder names come
 * from GetResourceString and so depend on the running Application's resources.
 */
using System;
using System.IO;
using Microsoft.Win32;
using Selnevel.Common.Tools;
using Selnevel.RecordedVideoUtility.UI;
using System.Windows.Media.Imaging;
using Selnevel.RecordedVideoUtility.Data;
using System.Windows.Controls;
using System.Collections.Generic;

/**
 * @file UtilFunction.cs
 * ユーティリティファンクションクラス
 * @date 2010-10-08
 */

namespace Selnevel.RecordedVideoUtility.Logic.Util
{
    class UtilFunction
    {
        private static readonly string PRESERVATIONDIR_KEY = "PreservationDirRVUtility";      //!< オートダウンロード保存先フォルダ  
        private const string PRESERVATIONDIR_SUB_KEY = @"SOFTWARE\Selnevel\WebView\VBAdminWeb\1.1";	//!< オートダウンロード保存先フォルダ
        private static readonly string _separator = "/";      //!< 年月日の区切り文字  
        /// <summary>
        /// One downloader instance serves every decoder registration and file check below, so its
        /// state is shared by all callers in the process.
        /// </summary>
        private static H264DecDownloader h264Downloader = new H264DecDownloader();
        /// <summary>
        /// Set only by LoadDecLib after a successful load and cleared by FreeDecLib. It keeps the
        /// library from being loaded or freed twice.
        /// </summary>
        private static bool isDecLibLoaded = false;

        /// <summary>
        /// レジストリの保存先フォルダのパスを取得
        /// </summary>
        /// <returns>string</returns>
        /// <date>2010-11-04</date>
        public static string GetDownloadFolderPathFromRegistry()
        {
            string path = string.Empty;
            try
            {
                // The as-cast turns a non-string value into null, so callers can receive null as
                // well as an empty string. Any exception from the registry read leaves the empty
                // string.
                path = Selnevel.Common.Tools.RegistryControlForVBAdminTools.ReadRegistryValue(PRESERVATIONDIR_SUB_KEY, PRESERVATIONDIR_KEY) as string;
            }
            catch (Exception)
            {
            }
            return path;
        }

        /// <summary>
        /// オートダウンロード保存先フォルダをレジストリに記録する
        /// </summary>
        /// <param name="value">オートダウンロード保存先フォルダ</param>
        /// <returns>void</returns>
        /// <date>2010-11-04</date>
        public static void SetDownloadFolderPathToRegistry(string value)
        {
            try
            {
                Selnevel.Common.Tools.RegistryControlForVBAdminTools.WriteRegistryValue(PRESERVATIONDIR_SUB_KEY, PRESERVATIONDIR_KEY, value, RegistryValueKind.String);
            }
            catch (Exception)
            {
                // A failed write is not reported to the caller. Instead the application is asked
                // to show its generic other-error message through ShowMessageAndDisabled.
                App app = (App)App.Current;
                app.ShowMessageAndDisabled(SDCardMessageBox.MessageCode.Error_Other);
            }
        }

        /// <summary>
        /// フォルダ名の生成
        /// </summary>
        /// <param name="data">データ</param>
        /// <returns>string</returns>
        /// <date>2010-11-05</date>
        public static string GetMoiveFolderName(IndexData data)
        {
            string folderName = string.Empty;

            // A null record yields an empty name rather than an exception.
            if (data == null)
            {
                return string.Empty;
            }

            //日付フォルダ
            string dateFolder = data.RecStartDate.ToString("yyyyMMdd");

            //ファイル名フォルダ
            //生成ルール：HHmmss_HHmmss_TZON_HDMP_CDID
            string movieFolder = string.Format("{0}_{1}_{2}", data.RecStartDate.ToString("HHmmss"), data.RecLastDate.ToString("HHmmss"), GetOffsetFolderName(data.DateOffset));
            // Example: a recording from 13:05:00 to 13:20:00 with offset 9 first gives
            // "130500_132000_+9", then has the type and codec folder names appended. An unmatched
            // type or codec contributes an empty segment, leaving two underscores together.
            movieFolder = string.Format("{0}_{1}_{2}", movieFolder, GetTypeFolderName(data.RecordType), GetCodecFolderName(data.Codec));

            // The result has two levels, the date folder and then the recording folder, joined
            // with the platform separator.
            folderName = System.IO.Path.Combine(dateFolder, movieFolder);

            return folderName;
        }

        /// <summary>
        /// フォルダ名の取得
        /// </summary>
        /// <param name="type">録画方式</param>
        /// <returns>string</returns>
        /// <date>2010-11-05</date>
        public static string GetCodecFolderName(BaseMovieData.CodecType type)
        {
            string result = string.Empty;

            // Codec values other than JPEG and H264 fall through and return the empty string.
            switch (type)
            {
                case BaseMovieData.CodecType.JPEG:
                    result = GetResourceString("Other_FolerNameJpeg");
                    break;
                case BaseMovieData.CodecType.H264:
                    result = GetResourceString("Other_FolerNameH264");
                    break;
            }
            return result;
        }

        /// <summary>
        /// フォルダ名の取得
        /// </summary>
        /// <param name="type">録画種別</param>
        /// <returns>string</returns>
        /// <date>2010-11-05</date>
        public static string GetTypeFolderName(BaseMovieData.RecType type)
        {
            string result = string.Empty;

            // Record types outside these five return the empty string, as does a missing resource
            // key.
            switch (type)
            {
                case BaseMovieData.RecType.EVNT:
                    result = GetResourceString("Other_FolerNameEvent");
                    break;
                case BaseMovieData.RecType.MANL:
                    result = GetResourceString("Other_FolerNameManual");
                    break;
                case BaseMovieData.RecType.UPLD:
                    result = GetResourceString("Other_FolerNameUpload");
                    break;
                case BaseMovieData.RecType.TIMR:
                    result = GetResourceString("Other_FolerNameTimer");
                    break;
                case BaseMovieData.RecType.STRM:
                    result = GetResourceString("Other_FolerNameStream");
                    break;
            }
            return result;
        }

        /// <summary>
        /// フォルダ名の取得
        /// </summary>
        /// <param name="offset">オフセット</param>
        /// <returns>string</returns>
        /// <date>2010-11-05</date>
        public static string GetOffsetFolderName(double offset)
        {
            string result = string.Empty;

            // Zero and positive offsets get an explicit plus sign, while negative ones already
            // carry a minus from ToString. So 0 gives "+0", 9 gives "+9" and -5 gives "-5".
            // ToString uses the current culture, so the decimal separator of a fractional offset
            // can vary.
            if (offset >= 0)
            {
                result += "+";
            }

            result += offset.ToString();

            return result;
        }

        /// <summary>
        /// リソースファイルから文字列を取得する
        /// </summary>
        /// <param name="key">リソースファイル名</param>
        /// <returns>リソースファイルの値</returns>
        /// <date>2010-10-14</date>
        public static string GetResourceString(string key)
        {
            string resourceString = string.Empty;
            try
            {
                // FindResource throws when the key is missing, and the cast throws when the
                // resource is not a string. Both cases fall back to the empty string.
                resourceString = (string)System.Windows.Application.Current.FindResource(key);
            }
            catch (Exception)
            {
            }

            return resourceString;
        }

        /// <summary>
        /// Nullableの値がTrueであるかどうかを取得する
        /// </summary>
        /// <param name="value">比較対象</param>
        /// <returns>結果　true: TRUE  false: Null or FALSE </returns>
        /// <date>2010-10-28</date>
        public static bool IsTrue(Nullable<bool> value)
        {
            bool result = false;

            // Null counts as false.
            if (value.HasValue)
            {
                result = value.Value;
            }
            return result;
        }

        /// <summary>
        /// パスから実行クラス名を取り出す
        /// </summary>
        /// <param name="path">実行クラスパス名</param>
        /// <returns>実行クラス名</returns>
        /// <date>2010-11-06</date>
        public static string GetExePath(string path)
        {
            string result = string.Empty;

            // The first drive-letter match fixes the start and the first ".exe" match fixes the
            // end. Both searches ignore case.
            int start = SearchPositionByRegex("[a-zA-Z]:", path);
            if (-1 == start)
            {
                throw new ArgumentOutOfRangeException("パスが不正です。");
            }

            int end = SearchPositionByRegex("\\.exe", path);
            if (-1 == end)
            {
                throw new ArgumentOutOfRangeException("パスが不正です。");
            }

            // Adding 4 keeps the ".exe" extension. For "C:\tools\app.exe", start is 0, end is 12
            // and length is 16, so the whole path is returned. Any text before the drive letter or
            // after the extension is cut off.
            int length = end - start + 4;

            result = path.Substring(start, length);

            return result;
        }

        /// <summary>
        /// 画像のイベント検出時刻を算出する
        /// </summary>
        /// <param name="imageId">画像ID</param>
        /// <param name="baseTime">比較日</param>
        /// <returns>イベント時刻</returns>
        /// <date>2010-11-11</date>
        public static DateTime GetEventTime(string imageId, DateTime baseTime)
        {
            try
            {
                // Element 1 is the text after the first hyphen. An identifier with no hyphen
                // throws IndexOutOfRangeException here, which the catch turns into
                // DateTime.MinValue.
                String imageDateStr = imageId.Split('-')[1];//YMMDDhmmss - 日付部分
                // ParseExact demands the piece match HHmmss exactly, so "131500" parses but "1315"
                // or a longer piece falls into the catch.
                DateTime imageDate = DateTime.ParseExact(imageDateStr, "HHmmss", null);

                // Only the time of day comes from the identifier; the date comes from baseTime. So
                // 13:15:00 with baseTime 2011-05-17 yields 2011-05-17 13:15:00.
                imageDate = new DateTime(baseTime.Year, baseTime.Month, baseTime.Day, imageDate.Hour, imageDate.Minute, imageDate.Second);

                return imageDate;
            }
            catch
            {
                return DateTime.MinValue;
            }
        }

        /// <summary>
        /// 文字列から正規表現内に当てはまる部分を取り出す
        /// </summary>
        /// <param name="condition">正規表現</param>
        /// <param name="source">元字符串</param>
        /// <returns> -1:error otherwise return Index()如果成功，返回包含字符串第一个“匹配”的索引位置; 否则，返回 -1。（也就是“匹配”的第一个字符的位置）</returns>
        /// <date>2011-1-21</date>
        public static int SearchPositionByRegex(string condition, string source)
        {
            int result = -1;
            // A new Regex is built on every call. IgnoreCase lets "\.exe" match ".EXE", and
            // Singleline only changes how '.' treats newlines.
            System.Text.RegularExpressions.Regex reg = new System.Text.RegularExpressions.Regex(condition, System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Singleline);
            System.Text.RegularExpressions.Match m = reg.Match(source);

            // m.Index is the position of the first character of the first match. No match keeps
            // -1.
            if (m.Success)
                result = m.Index;

            return result;
        }

        /// <summary>
        /// 画像熟読
        /// </summary>
        /// <param name="jpegFilePath">イメージパス</param>
        /// <param name="bitmap">表示先</param>
        /// <returns>true: 成功、false: 失敗</returns>
        /// <date>2010-11-29</date>
        public static bool LoadImage(string jpegFilePath, ref BitmapImage bitmap)
        {
            try
            {
                // A missing file returns false before any stream or bitmap is touched.
                if (!File.Exists(jpegFilePath))
                {
                    return false;
                }

                byte[] fileData = null;
                FileInfo fileInfo = new FileInfo(jpegFilePath);
                // The whole file is read into memory and the stream is closed right away. The
                // bitmap therefore decodes from memory and holds no handle on the file.
                using (FileStream fileStream = fileInfo.OpenRead())
                using (BinaryReader br = new BinaryReader(fileStream))
                {
                    fileData = br.ReadBytes((int)fileInfo.Length);
                }
                fileInfo = null;

                if (fileData == null || fileData.Length == 0)
                {
                    return false;
                }

                // When the caller passes null, a new BitmapImage is created and handed back
                // through ref.
                if (bitmap == null)
                {
                    bitmap = new BitmapImage();
                }

                // WPF allows BeginInit only once per BitmapImage, so passing an already
                // initialized bitmap throws here and the method returns false. Decoding errors
                // raised by EndInit also end in false.
                bitmap.BeginInit();
                bitmap.StreamSource = new System.IO.MemoryStream(fileData);
                bitmap.EndInit();
            }
            catch (System.Exception)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// 記録映像一覧の更新
        /// </summary>
        /// <param name="listView_MovieList">記録映像一覧</param>
        /// <param name="list">更新用記録映像一覧</param>
        /// <date>2010-12-20</date>
        public static void RenewalListView(ListView listView_MovieList, List<IndexData> list)
        {
            // Invoke runs the rebuild synchronously on the ListView's dispatcher at Input
            // priority. It can therefore be called from a worker thread and returns only after the
            // list is updated.
            listView_MovieList.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Input, (Action)(() =>
         {
            //選択状態待避用リスト
            List<IndexData> selectedIndexList = new List<IndexData>();

            //現在の選択状態を退避
            foreach (object indexData in listView_MovieList.SelectedItems)
             {
                // Selected items are copied out first because clearing Items below also empties
                // SelectedItems.
                selectedIndexList.Add((IndexData)indexData);
             }

             //選択解除
             listView_MovieList.IsEnabled = false;

             //データを削除
             listView_MovieList.Items.Clear();

             //データ作成
             foreach (IndexData indexData in list)
             {
                 listView_MovieList.Items.Add(indexData);
             }

             //データ選択状態復元
             foreach (IndexData selected in selectedIndexList)
             {
                 // The new list holds different objects, so the old selection is matched by start
                 // time, record type, codec and offset rather than by reference. If nothing
                 // matches, Find returns null and Contains rejects it.
                 IndexData data = list.Find(x => System.DateTime.Compare(x.RecStartDate, selected.RecStartDate) == 0
                                           && x.RecordType.CompareTo(selected.RecordType) == 0
                                           && x.Codec.CompareTo(selected.Codec) == 0
                                           && x.DateOffset == selected.DateOffset);

                 if (listView_MovieList.Items.Contains(data))
                 {
                     listView_MovieList.SelectedItems.Add(data);
                 }
             }

            //選択が１件もない場合
            if (selectedIndexList.Count == 0 && listView_MovieList.Items.Count > 0)
             {
                 // The list scrolls back to its first row only when nothing was selected before.
                 // With a prior selection, the scroll position is left alone.
                 listView_MovieList.ScrollIntoView(listView_MovieList.Items[0]);
             }

             //選択解除有効
             listView_MovieList.IsEnabled = true;
         }));   

        }
    
        /// <summary>
        /// H.264用デコーダーが登録済みか判定する
        /// </summary>
        /// <returns>false:未ダウンロードの場合</returns>
        public static bool IsRegisteredUser()
        {
            // This and the decoder helpers that follow forward directly to the shared downloader
            // without catching its exceptions.
            return h264Downloader.IsRegisteredUser();
        }

        /// <summary>
        /// H.264用デコーダー使用登録する
        /// </summary>
        /// <returns>登録した場合True/登録さなかった場合False</returns>
        public static bool AddDecLibDLLOccupancy()
        {
            return h264Downloader.AddRegisteredUser();
        }

        /// <summary>
        /// H.264用デコーダー使用登録を削除する
        /// </summary>
        /// <returns>登録ユーザー数</returns>
        public static int RemoveDecLibDLLOccupancy()
        {
            return h264Downloader.RemoveRegisteredUser();
        }

        /// <summary>
        /// H.264用デコーダーがダウンロード済みか判定する
        /// </summary>
        /// <returns>false:未ダウンロードの場合</returns>
        public static bool IsDecLibDllExists()
        {
            return h264Downloader.IsDownloadedH264Decoder();
        }

        /// <summary>
        /// H.264用デコーダーを削除する
        /// </summary>
        public static void DeleteDecLibDll()
        {
            h264Downloader.DeleteH264Decoder();
        }

        /// <summary>
        /// レジスタリスト取得
        /// </summary>
        /// <returns>true:存在する、false:存在しない</returns>
        /// <date>2011-05-18</date>
        public static bool IsRegisterLstExists()
        {
            return h264Downloader.IsRegisterListExists();
        }

        /// <summary>
        /// レジスタリスト削除
        /// </summary>
        /// <date>2011-05-18</date>
        public static void DeleteRegisterLst()
        {
            h264Downloader.DeleteRegisterList();
        }

        /// <summary>
        /// デコードライブラリの読み込みを行う
        /// </summary>
        /// <returns>TUREデコードライブラリ読み込み済み</returns>
        /// <date>2011-05-17</date>
        public static bool LoadDecLib()
        {
            if (!isDecLibLoaded)
            {
                // A failed load leaves the flag false, so the next call tries again. After a
                // success, later calls return true without reloading.
                isDecLibLoaded = Mov.H264DecControl.LoadDecLib();
            }

            return isDecLibLoaded;
        }

        /// <summary>
        /// デコードライブラリの開放を行う
        /// </summary>
        /// <date>2011-05-17</date>
        public static void FreeDecLib()
        {
            if (isDecLibLoaded)
            {
                // Clearing the flag after freeing lets a later LoadDecLib load the library again.
                // Calling FreeDecLib when nothing is loaded does nothing.
                Mov.H264DecControl.FreeDecLib();
                isDecLibLoaded = false;
            }
        }


        /// <summary>
        /// DateTimeから文字列（2011/01/01 11:11フォーマット）を取得する
        /// </summary>
        /// <param name="dateTime"></param>
        /// <returns></returns>
        public static string GetDateTimeString(DateTime dateTime)
        {
            // A fresh DateTimeFormatInfo carries invariant-culture names and patterns. Setting
            // DateSeparator makes each '/' in the format print as "/" regardless of the user's
            // culture.
            System.Globalization.DateTimeFormatInfo info = new System.Globalization.DateTimeFormatInfo();
            info.DateSeparator = _separator;

            // The pattern itself comes from the "Format_DateTime" resource. If that resource is
            // missing, the format is empty and DateTime falls back to its general pattern.
            return dateTime.ToString(GetResourceString("Format_DateTime"), info);
        }
    }
}
