/*
 * Rebuilds the recorded-video index on a BackgroundWorker and refreshes a list view from it.
 * Dowork runs fixed stages in order: load the saved index file, rebuild SD-card entries from the
 * camera over HTTP, rebuild local entries from download-folder names, merge, filter, refresh the
 * ListView and save the index. Every stage reads or writes the shared index manager on
 * RiUtilityGlobal.Instance, so the clear/set calls in loadSd and loadLocal must come before Merge.
 * Failures set ErrorMessageCode, mostly keeping the first error's code, and a cancellation request
 * ends a stage early with a true result rather than an error.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Selnevel.RecordedVideoUtility.Data;
using Selnevel.RecordedVideoUtility.Logic.Util;

namespace Selnevel.RecordedVideoUtility.Logic
{
    /// <summary>
    /// バックグラウンド処理クラス
    /// </summary>
    class BackgroundReload : IBackground
    {
        /// <summary>
        /// 引数データ
        /// </summary>
        private BackgroundBaseData argument;

        /// <summary>
        /// エラーメッセージコード取得
        /// </summary>
        public UI.SDCardMessageBox.MessageCode ErrorMessageCode { get; set; }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="arg">引数データ</param>
        public BackgroundReload(BackgroundBaseData arg)
        {
            // Error_UpdateFailed stays as the reported code when a failure path sets no code of
            // its own, such as loadRvListIndex returning false.
            this.argument = arg;
            // GetErrorMsgCode and the ErrorMessageCode property both read this value, which
            // Dowork, loadSd, loadLocal and ReloadExcept overwrite as stages fail.
            this.ErrorMessageCode = UI.SDCardMessageBox.MessageCode.Error_UpdateFailed;
        }

        /// <summary>
        /// 更新処理
        /// </summary>
        /// <param name="worker">BackgroundWorker</param>
        /// <returns>bool処理結果</returns>
        public bool Dowork(BackgroundWorker worker)
        {
            // ret starts true, and each later stage can only turn it false; it is never set back
            // to true.
            bool ret = true;
            // Rounds to 17, and the same value is passed to ReportProgress at each of the six
            // stage boundaries below.
            int progValue = (int)Math.Round(16.6666666666666666666666666666666667);

            // Checked before any argument is read, so a null worker returns false with the default
            // error code.
            if (worker == null) return false;

            // These unboxing casts throw if the entry is null or not a bool, and they run outside
            // any try block, so such an exception reaches the caller. The casts with "as" below
            // yield null instead.
            bool isSd = (bool)this.argument.GetData(BackgroundBaseData.DataType.IS_SD);
            bool isLocal = (bool)this.argument.GetData(BackgroundBaseData.DataType.IS_LOCAL);
            System.Windows.Controls.ListView listView = this.argument.GetData(BackgroundBaseData.DataType.MOVIELISTCONTROL) as System.Windows.Controls.ListView;
            string target = this.argument.GetData(BackgroundBaseData.DataType.DOWNLOADHOSTFOLDERPATH) as string;
            FilterSettingData filter = this.argument.GetData(BackgroundBaseData.DataType.FILTERSETTING) as FilterSettingData;

            // The first progress report comes before the first cancellation check, so even a run
            // cancelled at once reports 17.
            worker.ReportProgress(progValue);

            // キャンセルチェック
            if (worker.CancellationPending)
            {
                // Cancellation is reported as success, so the caller gets true without any index
                // change.
                return true;
            }

            // インデックス情報読み込み
            ret = loadRvListIndex(target);

            // loadRvListIndex's result is stored without a code change, so a failed index load
            // keeps the constructor's Error_UpdateFailed.
            worker.ReportProgress(progValue);

            if (worker.CancellationPending)
            {
                return true;
            }

            // SDカードのリスト読み込み
            if (isSd)
            {
                // loadSd sets its own ErrorMessageCode before returning false. Its cancellation
                // path returns true, so a cancelled SD pass does not mark the run as failed.
                if (!loadSd(worker))
                {
                    ret = false;
                }
            }

            // Unlike the earlier checks, cancellation here does not return. It only skips the
            // local scan, and the merge, filter, ListView refresh and save still run on whatever
            // data is in the index manager.
            worker.ReportProgress(progValue);

            if (worker.CancellationPending)
            {
                isLocal = false;
            }

            // Localリスト作成
            if (isLocal)
            {
                // loadLocal may overwrite an error code that loadSd already set, because it
                // assigns the code without checking ret.
                if (!loadLocal(target, worker))
                {
                    ret = false;
                }
            }

            // Merge runs even after an SD or local failure, so the list view still reflects the
            // partial data gathered so far.
            worker.ReportProgress(progValue);

            // IndexデータMerge
            if (!RiUtilityGlobal.Instance.IndexMng.Merge(true, true))
            {
                // A merge failure's code is taken only when no earlier stage failed, so the first
                // failure's code is the one reported.
                if (ret)
                {
                    this.ErrorMessageCode = RiUtilityGlobal.Instance.IndexMng.ErrorMessageCode;
                    ret = false;
                }
            }

            // The unfiltered list is a copy of DataList, so the ListView gets its own list rather
            // than the manager's.
            worker.ReportProgress(progValue);

            // フィルタ
            List<IndexData> filterList = new List<IndexData>(RiUtilityGlobal.Instance.IndexMng.DataList);
            // Any one set criterion, such as a start date, a non-empty codec set or a non-null
            // camera-presence flag, switches to the filtered list. With none set, the copy from
            // the line above is shown.
            if (filter.StartDate != null || filter.EndDate != null || filter.Codec.Count > 0 || filter.RecordType.Count > 0
                || filter.ExistInCamera != null || filter.Download.Count > 0)
            {
                // filterList is cleared before the ref call, so GetFilteredDataList supplies the
                // list that the ListView receives.
                filterList = null;
                RiUtilityGlobal.Instance.IndexMng.GetFilteredDataList(filter, ref filterList);
            }

            // ListView更新
            UtilFunction.RenewalListView(listView, filterList);

            // The sixth and last progress report comes after the ListView refresh.
            worker.ReportProgress(progValue);

            // The index is saved on success, and also after a failure whose code is
            // Warning_DownloadLimit. Any other failure skips the save, so the saved index keeps
            // its previous contents.
            if (ret || (!ret && this.ErrorMessageCode == UI.SDCardMessageBox.MessageCode.Warning_DownloadLimit))
            {
                // Saveファイル更新(最終保存日時更新)
                if (!RiUtilityGlobal.Instance.IndexMng.SaveIndex(RiUtilityGlobal.Instance.HostDownloadFolderPath))
                {
                    // A save failure only replaces the code when every earlier stage succeeded.
                    if (ret)
                    {
                        this.ErrorMessageCode = RiUtilityGlobal.Instance.IndexMng.ErrorMessageCode;
                        // In a local-only reload, any save failure other than a failed folder
                        // creation is reported as Error_UpdateDownloadFailed instead of the index
                        // manager's own code.
                        if (!isSd)
                        {
                            if (isLocal && this.ErrorMessageCode != UI.SDCardMessageBox.MessageCode.Error_DownloadFolderCreateFailed)
                            {
                                this.ErrorMessageCode = UI.SDCardMessageBox.MessageCode.Error_UpdateDownloadFailed;
                            }
                        }
                        ret = false;
                    }
                }
            }

            // true means every stage that ran succeeded or the run was cancelled. false means
            // ErrorMessageCode holds the reason.
            return ret;
        }

        /// <summary>
        /// エラーメッセージコード取得
        /// </summary>
        /// <returns>エラーメッセージコード</returns>
        public UI.SDCardMessageBox.MessageCode GetErrorMsgCode()
        {
            // Gives the same value as the ErrorMessageCode property, for callers that use the
            // method form.
            return this.ErrorMessageCode;
        }

        /// <summary>
        /// SDカードのリスト読み込み
        /// </summary>
        /// <param name="worker">BackgroundWorker</param>
        /// <returns>SDカードの読み込みができたらTrue</returns>
        private bool loadSd(BackgroundWorker worker)
        {
            // Returns false here without setting a code, so the caller sees the constructor
            // default.
            if (worker == null) return false;

            try
            {
                // A failed session check stops the pass before the old SD entries are cleared, so
                // the index keeps the previous SD data.
                if (!RiUtilityGlobal.Instance.CameraCommunicator.Exmem.CheckSession())
                {
                    this.ErrorMessageCode = UI.SDCardMessageBox.MessageCode.Warning_UrgedRestart;
                    return false;
                }

                // From this point on, any early return leaves the SD part of the index empty or
                // partly rebuilt, which the later Merge uses as it is.
                RiUtilityGlobal.Instance.IndexMng.ClearSdIndexData();

                // Status
                UI.SDCardMessageBox.MessageCode ret = RiUtilityGlobal.Instance.CameraCommunicator.CheckSdStatus();
                // CheckSdStatus returns None when the card is usable. Any other value is passed on
                // unchanged as the error code.
                if (ret != UI.SDCardMessageBox.MessageCode.None)
                {
                    this.ErrorMessageCode = ret;
                    return false;
                }

                if (worker.CancellationPending)
                {
                    // A cancelled pass returns true with the SD entries already cleared.
                    return true;
                }

                //////////////////////////////////////////////////////
                // IP接続のイベント検索を実施する
                Network.WvHttpExmem exmem = RiUtilityGlobal.Instance.CameraCommunicator.Exmem;
                List<TimeUnitObject> jpgObjectList = new List<TimeUnitObject>();
                // The file list is filled into jpgObjectList through the ref parameter. It feeds
                // the STRM entries built in the loop below.
                Network.WvHttpExmem.ErrorCode fileListResult = exmem.GetFileList(ref jpgObjectList, worker);

                // Only result codes 301 and 204 are mapped to errors here. Any other result falls
                // through, and whatever is in jpgObjectList is processed.
                if (fileListResult == Network.WvHttpExmem.ErrorCode.CODE_ERROR_301)
                    {
                        this.ErrorMessageCode = UI.SDCardMessageBox.MessageCode.Warning_NoSd;
                        return false;
                    }

                if (fileListResult == Network.WvHttpExmem.ErrorCode.CODE_ERROR_204)
                    {
                        this.ErrorMessageCode = UI.SDCardMessageBox.MessageCode.Warning_UrgedRestart;
                        return false;
                    }

                // Each TimeUnitObject from the file list becomes one SD entry of codec JPEG and
                // record type STRM. Its images are added in the object's frame order and are not
                // sorted, unlike the event entries below.
                foreach (TimeUnitObject tuo in jpgObjectList)
                {
                    if (worker.CancellationPending)
                    {
                        return true;
                    }
                    SdMoiveData mdata = new SdMoiveData();
                    mdata.Codec = BaseMovieData.CodecType.JPEG;
                    mdata.RecordType = BaseMovieData.RecType.STRM;

                    for (int i = 0; i < tuo.GetFrameCount(); i++)
                    {
                        // Each frame adds its image id and saved time. The third ImageId argument
                        // is always 0 here.
                        mdata.ImageList.Add(new BaseMovieData.ImageId(tuo.GetJpegImageInfo(i).GetImageId(), tuo.GetJpegImageInfo(i).GetSavedDateTime(),0));
                    }

                    mdata.summerTimeOffset = tuo.GetSummerTimeOffset();
                    // CalculateSpan runs after all images and the summer-time offset are set,
                    // since these are the inputs it has.
                    mdata.CalculateSpan();
                    // SetSdIndexData adds the entry to the index manager, and Merge later combines
                    // these entries with the local and saved ones.
                    RiUtilityGlobal.Instance.IndexMng.SetSdIndexData(mdata);
                }

                ///////////////////////////////////////////////////////////
                // H264,JPEGのイベント用リスト取得処理
                Array recVals = Enum.GetValues(typeof(BaseMovieData.RecType));
                // Enum.GetValues returns every member, and the loops below take only JPEG and H264
                // codecs and skip the OTHR and STRM record types.
                Array codecVals = Enum.GetValues(typeof(BaseMovieData.CodecType));
                Dictionary<BaseMovieData.RecType, List<TimeUnitObject>> jpgMovieDataListDic = new Dictionary<BaseMovieData.RecType, List<TimeUnitObject>>();
                Dictionary<BaseMovieData.RecType, List<TimeUnitObject>> h264MovieDataListDic = new Dictionary<BaseMovieData.RecType, List<TimeUnitObject>>();

                Network.WvDataExFileList dataExFileList = new Network.WvDataExFileList(RiUtilityGlobal.Instance.ConnectionData);
                // Casts 1 to 4 to ExFileType and asks the camera for one event list per type. A
                // null response skips that type, so its record type gets no dictionary key.
                for (int i = 1; i < 5; ++i)
                {
                    List<string> responseLine = dataExFileList.GetList((Network.ExFileType)i);
                    if (responseLine != null)
                    {
                        // Http通信でイベント動画のリストを取得する
                        Dictionary<BaseMovieData.CodecType, List<TimeUnitObject>> movieDataDic = GetTimeUnitObjectList(responseLine, worker);
                        // The cancellation check follows GetTimeUnitObjectList because that method
                        // skips new groups once cancellation is requested, which can leave its
                        // lists incomplete.
                        if (worker.CancellationPending)
                        {
                            return true;
                        }

                        BaseMovieData.RecType recType;
                        // Maps the list type to the record type of the entries built from it. Any
                        // value not named here becomes OTHR.
                        switch ((Network.ExFileType)i)
                        {
                            case Network.ExFileType.U:
                                recType = BaseMovieData.RecType.UPLD;
                                break;

                            case Network.ExFileType.E:
                                recType = BaseMovieData.RecType.EVNT;
                                break;

                            case Network.ExFileType.M:
                                recType = BaseMovieData.RecType.MANL;
                                break;

                            case Network.ExFileType.T:
                                recType = BaseMovieData.RecType.TIMR;
                                break;

                            default:
                                recType = BaseMovieData.RecType.OTHR;
                                break;
                        }

                        // Each record type gets a copy of that list's JPEG and H264 groups. Add
                        // throws on a repeated key, and the catch block below would turn that into
                        // Error_Other.
                        jpgMovieDataListDic.Add(recType, new List<TimeUnitObject>(movieDataDic[BaseMovieData.CodecType.JPEG]));
                        h264MovieDataListDic.Add(recType, new List<TimeUnitObject>(movieDataDic[BaseMovieData.CodecType.H264]));
                    }
                }

                // 動画情報作成
                foreach (BaseMovieData.CodecType codecVal in codecVals)
                {
                    // コーデックの判定
                    Dictionary<BaseMovieData.RecType, List<TimeUnitObject>> movieDataDic = null;
                    // Selects the JPEG or H264 dictionary that was filled from the camera lists
                    // above.
                    if (codecVal == BaseMovieData.CodecType.JPEG)
                    {
                        movieDataDic = jpgMovieDataListDic;
                    }
                    else if (codecVal == BaseMovieData.CodecType.H264)
                    {
                        movieDataDic = h264MovieDataListDic;
                    }

                    // 記録タイプごとにループ
                    foreach (BaseMovieData.RecType recVal in recVals)
                    {
                        // STRM entries were already built from the file-list pass, and OTHR is not
                        // built into entries here.
                        if ((recVal == BaseMovieData.RecType.OTHR) || (recVal == BaseMovieData.RecType.STRM))
                        {
                            continue;
                        }

                        // The indexer throws KeyNotFoundException when that record type's list was
                        // not returned. The catch below maps it to Error_Other.
                        List<TimeUnitObject> movieList = movieDataDic[recVal];

                        // 動画情報作成処理
                        foreach (TimeUnitObject tuo in movieList)
                        {
                            if (worker.CancellationPending)
                            {
                                return true;
                            }

                            // One SD entry is built for each hour group, with its codec and record
                            // type taken from the loop variables.
                            SdMoiveData mdata = new SdMoiveData();

                            mdata.Codec = codecVal;
                            mdata.RecordType = recVal;

                            for (int i = 0; i < tuo.GetFrameCount(); ++i)
                            {
                                mdata.ImageList.Add(new BaseMovieData.ImageId(tuo.GetJpegImageInfo(i).GetImageId(), tuo.GetJpegImageInfo(i).GetSavedDateTime(), 0));
                            }

                            mdata.summerTimeOffset = tuo.GetSummerTimeOffset();
                            mdata.CalculateSpan();
                            // The images are sorted by Id after CalculateSpan, so the span is
                            // computed from them in the order they were added.
                            mdata.ImageList.Sort((x, y) => x.Id.CompareTo(y.Id));
                            RiUtilityGlobal.Instance.IndexMng.SetSdIndexData(mdata);
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                // ReloadExcept turns the exception type into ErrorMessageCode, such as an HTTP
                // status or a timeout, before false is returned.
                ReloadExcept(exp);

                return false;
            }

            return true;
        }

        /// <summary>
        /// Localフォルダリスト読み込み
        /// </summary>
        /// <param name="target">ダウンロードフォルダパス</param>
        /// <param name="worker">BackgroundWorker</param>
        /// <returns>処理結果</returns>
        private bool loadLocal(string target, BackgroundWorker worker)
        {
            // Returns false without a code change, so the caller keeps the constructor default.
            if (worker == null) return false;

            try
            {
                // The local entries are cleared first, so an empty target below still removes all
                // old local entries and returns true.
                RiUtilityGlobal.Instance.IndexMng.ClearLocalIndexData();

                if (String.IsNullOrEmpty(target))
                {
                    return true;
                }

                if (!System.IO.Directory.Exists(target))
                {
                    // A missing download folder is created, so the scan below runs on an empty
                    // folder. A failed creation throws an IOException or
                    // UnauthorizedAccessException, which ReloadExcept maps to
                    // Error_UpdateDownloadFailed.
                    System.IO.Directory.CreateDirectory(target);
                }

                System.IO.DirectoryInfo di = new System.IO.DirectoryInfo(target);
                System.IO.DirectoryInfo[] codecFolderArray = di.GetDirectories();

                Dictionary<string, BaseMovieData.CodecType> codecColleciton = new Dictionary<string, BaseMovieData.CodecType>();
                // The folder-name tables map names to types. Name parts are upper-cased before
                // lookup, so only keys that match in upper case are ever found.
                codecColleciton.Add(Util.UtilFunction.GetCodecFolderName(BaseMovieData.CodecType.JPEG), BaseMovieData.CodecType.JPEG);
                codecColleciton.Add(Util.UtilFunction.GetCodecFolderName(BaseMovieData.CodecType.H264), BaseMovieData.CodecType.H264);

                Dictionary<string, BaseMovieData.RecType> recordTypeCollection = new Dictionary<string, BaseMovieData.RecType>();
                recordTypeCollection.Add(Util.UtilFunction.GetTypeFolderName(BaseMovieData.RecType.EVNT), BaseMovieData.RecType.EVNT);
                recordTypeCollection.Add(Util.UtilFunction.GetTypeFolderName(BaseMovieData.RecType.MANL), BaseMovieData.RecType.MANL);
                recordTypeCollection.Add(Util.UtilFunction.GetTypeFolderName(BaseMovieData.RecType.UPLD), BaseMovieData.RecType.UPLD);
                recordTypeCollection.Add(Util.UtilFunction.GetTypeFolderName(BaseMovieData.RecType.TIMR), BaseMovieData.RecType.TIMR);
                recordTypeCollection.Add(Util.UtilFunction.GetTypeFolderName(BaseMovieData.RecType.STRM), BaseMovieData.RecType.STRM);

                // 変数
                string[] arr;
                // Only the folders two levels down are read. The first-level folder name is never
                // checked, and the codec comes from the second-level name.
                foreach (System.IO.DirectoryInfo codecFolder in codecFolderArray)
                {
                    if (worker.CancellationPending)
                    {
                        return true;
                    }

                    // 記録タイプフォルダでループ処理
                    System.IO.DirectoryInfo[] recFolderArray = codecFolder.GetDirectories();

                    foreach (System.IO.DirectoryInfo recFolder in recFolderArray)
                    {
                        arr = recFolder.Name.Split('_');

                        // A folder name is split on underscores and needs at least five parts. For
                        // a name A_B_C_D_E, C is the date offset, D the record type and E the
                        // codec, and extra parts are ignored.
                        if (arr.Length >= 5)
                        {
                            System.IO.FileInfo[] movieFileArray = recFolder.GetFiles();
                            // Folders with no files directly inside them are not indexed.
                            if (movieFileArray != null && movieFileArray.Length > 0)
                            {
                                string saveDate = arr[2];
                                string recStr = arr[3].ToUpper();
                                string codecStr = arr[4].ToUpper();

                                LocalMovieData mdata = new LocalMovieData();
                                mdata.PcFolderPath = recFolder.FullName;

                                // A folder is registered only when both its codec part and its
                                // record-type part are found in the tables, so other folders are
                                // skipped silently.
                                if (codecColleciton.ContainsKey(codecStr))
                                {
                                    mdata.Codec = codecColleciton[codecStr];

                                    if (recordTypeCollection.ContainsKey(recStr))
                                    {
                                        mdata.RecordType = recordTypeCollection[recStr];
                                        double doubleWk = 0;
                                        // If the date part is not a number, DateOffset keeps its
                                        // default value and the folder is still registered.
                                        if (Double.TryParse(saveDate, out doubleWk))
                                        {
                                            mdata.DateOffset = doubleWk;
                                        }
                                        // SetLocalIndexData adds the entry to the index manager's
                                        // local data, which Merge then combines with the SD and
                                        // saved entries.
                                        RiUtilityGlobal.Instance.IndexMng.SetLocalIndexData(mdata);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                ReloadExcept(exp);

                return false;
            }

            return true;
        }

        /// <summary>
        /// インデックスファイル読み込み
        /// </summary>
        /// <returns>実行結果</returns>
        private bool loadRvListIndex(string target)
        {
            // A missing folder, or a null target, for which Directory.Exists returns false, counts
            // as success with nothing loaded.
            if (!System.IO.Directory.Exists(target))
            {
                return true;
            }

            // LoadIndex gives the result. Dowork keeps the constructor's error code when this
            // returns false.
            return RiUtilityGlobal.Instance.IndexMng.LoadIndex(target);
        }

        /// <summary>
        /// Imgファイルリストで登録されている日付時間毎に、
        /// 動画のファイル名ベースを記録しているリストを取得します。
        /// </summary>
        /// <param name="responseLines">Imgファイルリスト</param>
        /// <param name="worker">バックグラウンドワーカー</param>
        /// <returns>動画のファイル名ベースを記録しているリスト</returns>
        private Dictionary<BaseMovieData.CodecType, List<TimeUnitObject>> GetTimeUnitObjectList(List<string> responseLines, BackgroundWorker worker)
        {
            // Both codec keys exist from the start, so the caller's indexing by JPEG and H264
            // always finds a list, even an empty one.
            Dictionary<BaseMovieData.CodecType, List<TimeUnitObject>> codecMovieDataList = new Dictionary<BaseMovieData.CodecType, List<TimeUnitObject>>();
            codecMovieDataList.Add(BaseMovieData.CodecType.JPEG, new List<TimeUnitObject>());
            codecMovieDataList.Add(BaseMovieData.CodecType.H264, new List<TimeUnitObject>());

            // A valid line is a seven-character base name, then a codec, a 14-digit timestamp and
            // a 0/1 flag, separated by single spaces. Any other line is skipped.
            System.Text.RegularExpressions.Regex lineExp = new System.Text.RegularExpressions.Regex(@"^[E|M|U|T][0-9]{2}_[0-9]{3} (JPEG|H264) [0-9]{14} (0|1)$");
            System.Text.RegularExpressions.Regex baseNameExp = new System.Text.RegularExpressions.Regex(@"[E|M|U|T][0-9]{2}_[0-9]{3}");
            System.Text.RegularExpressions.Regex codecExp = new System.Text.RegularExpressions.Regex(@"JPEG|H264");
            System.Text.RegularExpressions.Regex dateExp = new System.Text.RegularExpressions.Regex(@"[0-9]{14}");

            System.Text.RegularExpressions.Match baseNameMatch = null;
            System.Text.RegularExpressions.Match codecMatch = null;
            System.Text.RegularExpressions.Match dateMatch = null;

            string isSummerTime = String.Empty;

            /////////////////////////////////////
            // RV側のGMTオフセットを取得
            double rvSideGMTOffset = RiUtilityGlobal.Instance.IndexMng.GMTOffset;
            
            /////////////////////////////////////
            // ファイルの日付
            DateTime imgSaveDateTimeValue = DateTime.MinValue;

            /////////////////////////////////////
            // 一つ前のTimeUnitObject
            TimeUnitObject preTu = null;
            string preCodec = string.Empty;

            foreach (string line in responseLines)
            {
                ////////////////////////////////
                // responseLinesが正しいフォーマット以外のデータの場合は処理をスキップする
                if (!lineExp.IsMatch(line)) continue;

                ////
                // パターンマッチに使うMatch変数を正規表現で作成
                baseNameMatch = baseNameExp.Match(line.ToUpper());
                codecMatch = codecExp.Match(line.ToUpper());
                dateMatch = dateExp.Match(line.ToUpper());
                // The flag's position is fixed by the format: 7 name characters, a space, 4 codec
                // characters and a space end at index 12, the timestamp fills 13 to 26, and a
                // space at 27 puts the flag at 28.
                isSummerTime = line.Substring(28, 1);

                ///////////////////////////
                // フォーマットのパースに成功した場合
                if (DateTime.TryParseExact(dateMatch.Value, "yyyyMMddHHmmss", null, System.Globalization.DateTimeStyles.None, out imgSaveDateTimeValue))
                {
                    // RV側で使うGMT offset
                    DateTime workDT = new System.DateTime(int.Parse(dateMatch.Value.Substring(0, 4)),    // Year
                                                    int.Parse(dateMatch.Value.Substring(4, 2)),     // Month
                                                    int.Parse(dateMatch.Value.Substring(6, 2)),     // Day
                                                    int.Parse(dateMatch.Value.Substring(8, 2)),     // Hour
                                                    int.Parse(dateMatch.Value.Substring(10, 2)),    // Minute
                                                    int.Parse(dateMatch.Value.Substring(12, 2)));   // Second
                    
                    // The camera-side offset is added in hours and may be fractional. For example,
                    // a stamp at 23:30 with an offset of 1.5 becomes 01:00 on the next day.
                    DateTime saveDateTimeVal = workDT.AddHours(rvSideGMTOffset);
                    
                    ////////////////////////////
                    // 記録タイプごとにRv側で用いる配列に格納する（古い順にする）
                    string currentTU = saveDateTimeVal.ToString("yyyyMMddHH") + isSummerTime;

                    ////////////////////
                    // 一つ前と同じ日時・コーデックの場合は一つ前のものに追加する
                    if ((preTu != null) && (preTu.CompareTo(currentTU) == 0) && (codecMatch.Value == preCodec))
                    {
                        // Listに追加
                        JpegImageInfo jii = new JpegImageInfo(baseNameMatch.Value, dateMatch.Value);
                        preTu.AddImageInfo(jii);
                    }
                    else
                    {
                        // Listに追加
                        JpegImageInfo jii = new JpegImageInfo(baseNameMatch.Value, dateMatch.Value);

                        // preTu is reset so the search below either finds an existing group for
                        // this key or leaves null to request a new one.
                        preTu = null;

                        preCodec = codecMatch.Value;

                        // コーデック取得
                        BaseMovieData.CodecType codecType = 0;
                        // The line format allows only JPEG or H264, so one of these branches
                        // always sets codecType.
                        if (preCodec == "JPEG")
                        {
                            codecType = BaseMovieData.CodecType.JPEG;
                        }
                        else if (preCodec == "H264")
                        {
                            codecType = BaseMovieData.CodecType.H264;
                        }

                        // 時間が同じ場合は前に作ったものを使う
                        foreach (TimeUnitObject tu in codecMovieDataList[codecType])
                        {
                            // Groups with the same key can be reached again after lines for
                            // another key or codec, and the image joins the existing group.
                            if (tu.CompareTo(currentTU) == 0)
                            {
                                preTu = tu;
                                break;
                            }
                        }

                        if (preTu == null)
                        {
                            if (worker.CancellationPending)
                            {
                                // After cancellation, lines that would start a new group are
                                // skipped. Lines for existing groups are still added, so the
                                // result is partial, and the caller checks cancellation right
                                // after.
                                continue;
                            }

                            int summetTimeFlg = 0;
                            // The flag is 0 or 1 by the line format, so TryParse always succeeds
                            // here.
                            int.TryParse(isSummerTime, out summetTimeFlg);

                            // 新規生成
                            preTu = new TimeUnitObject(saveDateTimeVal.ToString("yyyyMMddHH"), summetTimeFlg);
                            // The scan starts from the end and moves back until a group compares
                            // lower than the key, which keeps the list in ascending key order. For
                            // example, with keys [A, C] and a new B, the index goes 2 to 1 and B
                            // is inserted between them.
                            int insertIndex = codecMovieDataList[codecType].Count;
                            for (; insertIndex > 0; insertIndex--)
                            {
                                TimeUnitObject work = codecMovieDataList[codecType][insertIndex - 1];
                                if (work.CompareTo(currentTU) < 0)
                                {
                                    break;
                                }
                            }

                            // 古い順に挿入する
                            codecMovieDataList[codecType].Insert(insertIndex, preTu);

                        }
                        // The new or found group receives the line's image info, keyed by base
                        // name and timestamp.
                        preTu.AddImageInfo(jii);
                    }
                }
            }

            return codecMovieDataList;
        }

        private void ReloadExcept(Exception exp)
        {
            // Error_Connection is the result for a WebException whose HTTP status and status value
            // match none of the cases below.
            this.ErrorMessageCode = UI.SDCardMessageBox.MessageCode.Error_Connection;
            if (exp is System.Net.WebException)
            {
                if (((System.Net.WebException)exp).Response is System.Net.HttpWebResponse)
                {
                    System.Net.HttpStatusCode code = ((System.Net.HttpWebResponse)((System.Net.WebException)exp).Response).StatusCode;
                    switch (code)
                    {
                        case System.Net.HttpStatusCode.OK:          // 200
                            // An HTTP 200 counts as an error only when the message starts with
                            // this 17-character marker. The three characters after it are read as
                            // a status, and only 501 and 508 change the code.
                            if (((System.Net.WebException)exp).Message.StartsWith("Livescope-Status:"))
                            {
                                string livescopeStatus = ((System.Net.WebException)exp).Message.Substring(17, 3);

                                switch (livescopeStatus)
                                {
                                    case "501":
                                    case "508":
                                        this.ErrorMessageCode = UI.SDCardMessageBox.MessageCode.Warning_UrgedRestart;
                                        break;
                                }
                            }
                            break;

                        case System.Net.HttpStatusCode.ProxyAuthenticationRequired: // 407
                        // Both authentication statuses, 401 and 407, are reported as a changed
                        // password.
                        case System.Net.HttpStatusCode.Unauthorized:                // 401
                            this.ErrorMessageCode = UI.SDCardMessageBox.MessageCode.Warning_PasswordChanged;
                            break;

                        case System.Net.HttpStatusCode.BadRequest:  // 400
                        case System.Net.HttpStatusCode.Forbidden:   // 403
                        case System.Net.HttpStatusCode.PaymentRequired:     // 402
                        // Every other HTTP status, including the ones listed above this label, is
                        // reported as a failed camera update.
                        default:
                            this.ErrorMessageCode = UI.SDCardMessageBox.MessageCode.Error_UpdateCameraFailed;  // プロトコルエラー
                            break;
                    }
                }

                // This check runs after the HTTP mapping, so a Timeout status replaces any code
                // set there with Warning_UrgedRestart.
                System.Net.WebExceptionStatus webExpStat = ((System.Net.WebException)exp).Status;
                switch (webExpStat)
                {
                    case System.Net.WebExceptionStatus.Timeout:
                        this.ErrorMessageCode = UI.SDCardMessageBox.MessageCode.Warning_UrgedRestart;
                        break;
                }
            }
            else if (exp is UnauthorizedAccessException || exp is System.IO.IOException)
            {
                // File-system failures from the local folder scan, such as a denied directory
                // creation, map here.
                this.ErrorMessageCode = UI.SDCardMessageBox.MessageCode.Error_UpdateDownloadFailed;
            }
            else
            {
                // Every other exception type, such as a KeyNotFoundException from the dictionary
                // lookups in loadSd, is reported as Error_Other.
                this.ErrorMessageCode = UI.SDCardMessageBox.MessageCode.Error_Other;
            }
        }
    }
}
