/*
 * Builds a movie's image list from the files in a local folder. Load picks .jpg or .mov by Codec,
 * so Codec must be set first; it keeps only names matching a fixed pattern and reads dates from
 * each file's header. JPEG headers are read on three threads that append to imageListTemp under a
 * lock, and the entries are then copied into ImageList and sorted by CalculateSpan. H264 headers
 * are read one by one. Both paths skip rereading when the current list still appears to match the
 * folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ComponentModel;
using System.Threading;
using System.Text.RegularExpressions;

using Selnevel.RecordedVideoUtility.Logic.Util;

namespace Selnevel.RecordedVideoUtility.Data
{
    /// <summary>ローカルファイルの動画データクラス</summary>
    internal class LocalMovieData: BaseMovieData
    {
        #region Property

        /// <summary>PC上のフォルダパス</summary>
        public string PcFolderPath { get; set; }
        
        /// <summary>
        /// Collects JPEG results from the worker threads. Between loads it also serves as a record
        /// of the last JPEG read in the reuse check.
        /// </summary>
        private List<ImageId> imageListTemp = new List<ImageId>();

        #endregion

        #region Method

        /// <summary>
        /// Rebuilds the file name from an entry's Id. A null entry gives an empty string.
        /// </summary>
        public static string GetJpegFileName(ImageId data)
        {
            if (data == null)
            {
                return string.Empty;
            }
            return string.Format("{0}.jpg", data.Id);
        }

        public static string GetH264FileName(ImageId data)
        {
            if (data == null)
            {
                return string.Empty;
            }
            return string.Format("{0}.mov", data.Id);
        }

        /// <summary>指定したフォルダパス上のファイルを一覧で保持する</summary>
        public bool Load(BackgroundWorker worker)
        {
            return this.Load(this.PcFolderPath, worker);
        }

        /// <summary>指定したフォルダパス上のファイルを一覧で保持する</summary>
        /// <param name="folderPath">指定フォルダパス</param>
        /// <returns></returns>
        public bool Load(string folderPath, BackgroundWorker worker)
        {
            // A missing folder clears both lists and returns false without changing PcFolderPath.
            if (!Directory.Exists(folderPath))
            {
                this.ImageList.Clear();
                this.imageListTemp.Clear();
                return false;
            }

            this.PcFolderPath = folderPath;
            string extension = this.Codec == CodecType.JPEG ? "jpg" : "mov";

            //Jpegファイル、H264ファイルをそれぞれ個別で取得する
            string searchPattern = "*." + extension;

            string[] filePaths = Directory.GetFiles(folderPath, searchPattern);
            var fileList = new List<string>(filePaths.ToArray());
            // Names must begin with 14 digits, a dash, 6 digits, a dash, an optional character
            // from the class, 2 digits, an underscore and 3 digits, then any single character
            // before the extension. Nothing is checked after that, so
            // 12345678901234-123456-E01_001.jpg passes.
            Regex reg = new Regex(@"^[0-9]{14}-[0-9]{6}-[E|M|U|T]{0,1}[0-9]{2}_[0-9]{3}." + extension);
            foreach (string filePath in filePaths)
            {
                if (!reg.IsMatch(Path.GetFileName(filePath)))
                {
                    fileList.Remove(filePath);
                    continue;
                }
            }

            filePaths = fileList.ToArray();

            // No matching files returns false but leaves ImageList as it was.
            if (filePaths == null || filePaths.Length == 0)
            {
                return false;
            }

            if (this.Codec == CodecType.JPEG)
            {
                {
                    //何もしないとJpegのヘッダー取得の処理時間が常にかかってしまうので
                    //新たに読み込むファイルに差異がある場合は読み直す
                    bool query = false;
                    // A reread is forced when no JPEG results are held, when the file count
                    // differs from ImageList, or when the two lists differ in size.
                    if (imageListTemp.Count == 0)
                    { query = true; }
                    if (ImageList.Count != filePaths.Length)
                    { query = true; }
                    if (imageListTemp.Count != ImageList.Count)
                    { query = true; }

                    if (!query)
                    {
                        {
                            //ファイル数が同じだとしても中身がちがう可能性があるためチェックを行う
                            imageListTemp.Sort((x, y) => x.Date.CompareTo(y.Date));

                            // With equal counts, the list is reused only if every stored Id still
                            // names a file in the folder. In that case Load returns true without
                            // touching ImageList.
                            for (int i = 0; i < ImageList.Count; i++)
                            {
                                if (!filePaths.Any(x => Path.GetFileNameWithoutExtension(x).Equals(ImageList[i].Id)))
                                { query = true; break; }
                            }
                        }
                    }

                    //中身が違えば処理を継続する
                    if (!query)
                    { return true; }
                }

                this.ImageList.Clear();
                this.imageListTemp.Clear();

                //Jpegヘッダ読み込みを並列処理する
                {
                    // Files are dealt round-robin, with file k going to list k % 3, so seven files
                    // split 3, 2, 2.
                    int threadNum = 3;

                    //ファイルリストの分割
                    List<string>[] fileListArray = new List<string>[threadNum];
                    for (int i = 0; i < threadNum; i++)
                    { fileListArray[i] = new List<string>(); }

                    //スレッドオブジェクトを初期化
                    List<Thread> threadList = new List<Thread>();
                    for (int i = 0; i < threadNum; i++)
                    { threadList.Add(new Thread(new ParameterizedThreadStart(ReadJpegHeaderFunction))); }

                    //ファイルの分割リスト作成
                    int fileNo = 0;
                    foreach (string file in filePaths)
                    {
                        fileListArray[fileNo % threadNum].Add(file);
                        fileNo++;
                    }

                    //スレッドを起動して終了を待つ
                    {
                        for (int i = 0; i < threadNum; i++)
                        { threadList[i].Start(new object[] { fileListArray[i], worker }); }
                        
                        for (int i = 0; i < threadNum; i++)
                        { threadList[i].Join(); }
                    }

                    //取得結果を格納
                    
                    this.ImageList.AddRange(this.imageListTemp);

                    //念のためソート
                    this.CalculateSpan();
                }
            }
            else
            {
                // H264 files are reread only when the count changes, so the same count with
                // different files keeps the old list. A cancel returns true with ImageList partly
                // filled.
                if (this.ImageList.Count != filePaths.Length)
                {
                    //画像リスト初期化
                    this.ImageList.Clear();

                    //取得エラー回避
                    DateTime date = DateTime.MinValue;
                    TimeSpan time = TimeSpan.MinValue;

                    //ファイルの数だけループ
                    foreach (string file in filePaths)
                    {
                        //Cancel要求確認
                        if (worker != null && worker.CancellationPending)
                        { return true; }
                        //ファイルの情報(日時)を取得し、画像リストに格納
                        if (H264Util.ReadHeader(file, out date, out time))
                        {
                            // Date and duration come from the clip header. TimeSpan holds the
                            // duration in ticks, not the tenths-of-a-second value CalculateSpan
                            // would give.
                            this.ImageList.Add(new ImageId(Path.GetFileNameWithoutExtension(file), date, time.Ticks));
                        }
                    }

                    this.ImageList.Sort((x, y) => x.Date.CompareTo(y.Date));
                }
            }            
            
            return true;
        }

        /// <summary>
        /// Thread body. It expects an object array holding a file list and a BackgroundWorker,
        /// stops on cancellation, and skips files whose header can't be read. Each date is stored
        /// shifted by the header's offset in minutes, with TimeSpan 0 until CalculateSpan runs.
        /// </summary>
        private void ReadJpegHeaderFunction(object arg)
        {
            object[] param = arg as object[];

            List<string> fileList = param[0] as List<string>;
            BackgroundWorker worker = param[1] as BackgroundWorker;

            foreach (string file in fileList)
            {
                //Cancel要求確認
                if (worker != null && worker.CancellationPending)
                { return; }

                DateTime date = DateTime.MinValue;
                short offset = 0;

                if (JpegUtil.ReadHeader(file, out date, out offset))
                {
                    // Three threads append at the same time, so every write to imageListTemp goes
                    // through this lock.
                    lock (this.imageListTemp)
                    {
                        this.imageListTemp.Add(new ImageId(Path.GetFileNameWithoutExtension(file), date.AddMinutes(offset), 0));
                    }
                }
            }
        }
        #endregion
    }
}
