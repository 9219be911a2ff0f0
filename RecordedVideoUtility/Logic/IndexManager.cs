/*
 * Keeps three collections of recorded-movie index entries: SdList for movies read from the SD
 * card, LocalList for movie folders found on the PC, and DataList, the merged list that is saved,
 * loaded and filtered. SetSdIndexData and SetLocalIndexData fill the two side lists. LoadIndex
 * reads the index file under a root folder into DataList and rebuilds LocalList from the folder
 * names it implies. Merge then combines SdList and LocalList into DataList, works out how far each
 * movie has been downloaded by matching file names, sorts the list and trims it to the limit.
 * SaveIndex writes DataList back to disk behind a temporary backup. Entries from different lists
 * are treated as the same movie when record start date, record type, codec and date offset all
 * match; most failures are swallowed, and ErrorMessageCode carries the reason for false results
 * from SaveIndex and Merge.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Windows;
using System.Text.RegularExpressions;
using Selnevel.RecordedVideoUtility.Data;
using Selnevel.RecordedVideoUtility.Logic;
using Selnevel.RecordedVideoUtility.Logic.Util;
using Selnevel.RecordedVideoUtility.UI;

namespace Selnevel.RecordedVideoUtility.Logic
{
    /// <summary>
    /// Lookups across the lists never use object identity; they repeat the same four-field
    /// comparison (RecStartDate, RecordType, Codec, DateOffset) in every method.
    /// </summary>
    class IndexManager
    {
        /// <summary>
        /// Name of the index file, with no extension, placed directly in the root folder given to
        /// SaveIndex and LoadIndex.
        /// </summary>
        private static readonly string INDEXFILENAME = "rvListIndex";
        /// <summary>
        /// Upper bound on DataList after Merge; the oldest entries beyond this count are dropped.
        /// </summary>
        public static readonly int LIST_LIMITNUMBER = 10000;

        /// <summary>
        /// Hours added to the date offset when the SD data reports any nonzero summerTimeOffset;
        /// the size of that reported value is not used, only whether it is nonzero.
        /// </summary>
        private static readonly int SUMMER_TIME_OFFSET = 1;
        // liner search predicate
        private static Predicate<IndexData> sameMovie;
        /// <summary>
        /// Each key is a new IndexData built in SetSdIndexData whose SdIndexData points to the same
        /// object stored as the value.
        /// </summary>
        private Dictionary<IndexData, SdMoiveData> SdList { get; set; }

        /// <summary>
        /// Keys are IndexData objects created by SetLocalIndexData; each key's LocalIndexData is
        /// kept equal to its value, including on replace.
        /// </summary>
        private Dictionary<IndexData, LocalMovieData> LocalList { get; set; }
        /// <summary>
        /// Merged list read by SaveIndex and GetFilteredDataList; it can hold key objects taken
        /// directly from SdList or LocalList.
        /// </summary>
        public List<IndexData> DataList { get; set; }
        /// <summary> Error message code </summary>
        public SDCardMessageBox.MessageCode ErrorMessageCode { get; set; }
        /// <summary> GMT offset (time diff) </summary>
        public double GMTOffset { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public IndexManager()
        {
            DataList = new List<IndexData>();
            SdList = new Dictionary<IndexData, SdMoiveData>();
            LocalList = new Dictionary<IndexData, LocalMovieData>();
            // Default code, so a false result that sets no more specific code still reports an
            // update failure.
            ErrorMessageCode = SDCardMessageBox.MessageCode.Error_UpdateFailed;

        }

        /// <summary>
        /// Set SD card data
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public void SetSdIndexData(SdMoiveData data)
        {
            // Any exception, such as First throwing on an empty ImageList or Add throwing, is
            // swallowed and the movie is silently not added.
            try
            {
                // calc GMT offset
                data.DateOffset = GMTOffset;

                // Example: GMTOffset 9 and a nonzero summerTimeOffset give DateOffset 10.
                if (data.summerTimeOffset != 0)
                {
                    data.DateOffset += SUMMER_TIME_OFFSET;
                }

                // calc start date according to the first image's date and the GMT offset
                DateTime firstImageDate = data.ImageList.First<BaseMovieData.ImageId>().Date.AddHours(data.DateOffset);

                // create record start/ last date by date on hour basis
                DateTime startDate = new DateTime(firstImageDate.Year, firstImageDate.Month, firstImageDate.Day, firstImageDate.Hour, 0, 0);
                // The window spans the whole local clock hour of the first image. Example: first
                // image at 03:25 UTC with offset 9 gives local 12:25, so the window is 12:00:00 to
                // 12:59:59 local.
                DateTime lastDate = new DateTime(firstImageDate.Year, firstImageDate.Month, firstImageDate.Day, firstImageDate.Hour, 59, 59);

                // SD card date info uses Universal Time Coordinated(UTC).Convert it to local time.
                data.StartDate = startDate.AddHours(-1 * data.DateOffset);
                // Continuing the example, subtracting 9 hours stores 03:00:00 and 03:59:59. With a
                // fractional offset such as 5.5 the stored bounds fall on the half hour.
                data.LastDate = lastDate.AddHours(-1 * data.DateOffset);

                // add
                IndexData indexData = new IndexData();
                // SdIndexData and the image count are set before SetProperties; DateOffset is then
                // copied explicitly because it is one of the four fields every matching predicate
                // compares.
                indexData.SdIndexData = data;
                indexData.SdCardExist = true;
                indexData.SdcardImageNumber = data.ImageList.Count;
                indexData.SetProperties();
                indexData.DateOffset = data.DateOffset;
                // The same SdMoiveData is reachable both as the dictionary value and through the
                // key's SdIndexData.
                SdList.Add(indexData, data);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Remove SD card data
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public void RemoveSdIndexData(IndexData data)
        {
            // First throws when no SD entry matches; the catch then skips every later step, so
            // DataList and LocalList stay unchanged.
            try
            {
                // delete
                var sdListdata = SdList.First((x) =>
                    (x.Key.RecStartDate.CompareTo(data.RecStartDate) == 0 &&
                    x.Key.RecordType == data.RecordType &&
                    x.Key.Codec == data.Codec && x.Key.DateOffset.CompareTo(data.DateOffset) == 0));
                // Only the first SD entry with matching fields is removed.
                SdList.Remove(sdListdata.Key);

                // A movie with no complete copy on the PC has nothing left once it is gone from
                // the card, so it leaves the merged list; a completely downloaded one stays and is
                // only marked absent from the card.
                if (data.PcExist == IndexData.DownloadedType.NOTDOWNLOAD || data.PcExist == IndexData.DownloadedType.DOWNLOADPARTLY)
                {
                    DataList.Remove(data);
                }
                else
                {
                    // Cleared here so the entry shows as PC-only without waiting for the next
                    // Merge.
                    data.SdCardExist = false;
                    data.SdcardImageNumber = 0;
                }


                // search Delete Index List
                if (data.PcExist == IndexData.DownloadedType.NOTDOWNLOAD)
                {
                    // The local entry is dropped only for NOTDOWNLOAD; a partially downloaded
                    // movie keeps its LocalList entry even though it was removed from DataList
                    // above.
                    var localData = LocalList.Where(x =>
                        (x.Key.RecStartDate.CompareTo(data.RecStartDate) == 0 &&
                        x.Key.RecordType == data.RecordType &&
                        x.Key.Codec == data.Codec && x.Key.DateOffset.CompareTo(data.DateOffset) == 0));
                    // The Where count guards the following First call, which would otherwise throw
                    // when there is no match.
                    if (localData.Count() > 0)
                    {
                        var localListdata = LocalList.First(x =>
                            (x.Key.RecStartDate.CompareTo(data.RecStartDate) == 0 &&
                            x.Key.RecordType == data.RecordType &&
                            x.Key.Codec == data.Codec && x.Key.DateOffset.CompareTo(data.DateOffset) == 0));
                        // Removes only the first local entry with matching fields.
                        LocalList.Remove(localListdata.Key);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Clear SD card data
        /// </summary>
        /// <returns></returns>
        public void ClearSdIndexData()
        {
            // Clears each SD movie's image list, not just the dictionary. After Merge, DataList
            // entries point to these same SdMoiveData objects through SdIndexData, so their image
            // lists become empty too.
            foreach (IndexData indexData in this.SdList.Keys)
            {
                // release image id list
                indexData.SdIndexData.ImageList.Clear();
            }

            // The keys themselves stay in DataList if Merge already added them there.
            this.SdList.Clear();
        }


        /// <summary>
        /// Set PC index data
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public void SetLocalIndexData(LocalMovieData data)
        {
            // Expects a path of the form root, then a date folder, then a movie folder named
            // start_end_offset. Too few path segments or underscore parts throw IndexOutOfRange,
            // which is caught, and the movie is not added.
            try
            {
                // folder name strings
                string pcFolderName = Path.GetFileName(data.PcFolderPath);

                // get root folder & date strings
                string[] allFolders = data.PcFolderPath.Split(Path.DirectorySeparatorChar);
                // The second-to-last path segment is the parent folder name, which supplies the
                // date part for both parses below.
                string dateString = allFolders[allFolders.Length - 2];

                // split folder name
                string[] ymdhms = pcFolderName.Split('_');

                // get record start/stop date and GMT offset
                data.StartDate = Util.DateTimeUtility.Parse(dateString, ymdhms[0]);
                // Example: for a folder "A_B_9" under parent "X", StartDate comes from Parse("X",
                // "A"), LastDate from Parse("X", "B"), and the offset becomes 9.
                data.LastDate = Util.DateTimeUtility.Parse(dateString, ymdhms[1]);
                double gmtOffSet = 0;
                // If the third part does not parse as a double, DateOffset keeps whatever the
                // caller already set; LoadIndex presets it for this reason.
                if (double.TryParse(ymdhms[2], out gmtOffSet))
                {
                    data.DateOffset = gmtOffSet;
                }

                // search local list
                var listdata = LocalList.Where(x =>
                                    (x.Key.RecStartDate.CompareTo(data.StartDate) == 0 &&
                                    x.Key.RecordType == data.RecordType &&
                                    x.Key.Codec == data.Codec && x.Key.DateOffset.CompareTo(data.DateOffset) == 0));
                // if hit, it already exists.
                if (listdata.Count<KeyValuePair<IndexData, LocalMovieData>>() > 0)
                {
                    // replace
                    var localListdata = LocalList.First(x =>
                                    (x.Key.RecStartDate.CompareTo(data.StartDate) == 0 &&
                                    x.Key.RecordType == data.RecordType &&
                                    x.Key.Codec == data.Codec && x.Key.DateOffset.CompareTo(data.DateOffset) == 0));
                    // Replaces the value but keeps the existing key object, which may already be
                    // referenced from DataList.
                    LocalList[localListdata.Key] = data;
                    // The key's LocalIndexData is updated too, so key and value keep pointing to
                    // the same data.
                    localListdata.Key.LocalIndexData = data;
                }
                else // if not, add
                {
                    // A newly found folder counts as a complete download; Merge recomputes PcExist
                    // afterwards when the movie is also on the card.
                    IndexData indexData = new IndexData();
                    indexData.LocalIndexData = data;
                    indexData.PcExist = IndexData.DownloadedType.COMPLETE;
                    indexData.SetProperties();
                    // Set after SetProperties, as in SetSdIndexData, so matching uses the offset
                    // taken from the folder name.
                    indexData.DateOffset = data.DateOffset;
                    LocalList.Add(indexData, data);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Clear PC file data
        /// </summary>
        /// <returns></returns>
        public void ClearLocalIndexData()
        {
            // Clears the image lists shared with any DataList entry that received this
            // LocalMovieData during Merge.
            foreach (IndexData indexData in this.LocalList.Keys)
            {
                // release image id list
                indexData.LocalIndexData.ImageList.Clear();
            }

            // The keys themselves stay in DataList if Merge already added them there.
            this.LocalList.Clear();
        }

        /// <summary>
        /// Save index due to disk information on the source the specified path.
        /// <paramref name="hostRootFolderPath">!!!! the specified path must not have "terminating separators"!!!!</paramref>
        /// </summary>
        /// <param name="hostRootFolderPath"></param>
        /// <returns></returns>
        public bool SaveIndex(String hostRootFolderPath)
        {
            // An empty path is treated as nothing to save and counts as success without touching
            // the disk.
            if (String.IsNullOrEmpty(hostRootFolderPath))
            {
                return true;
            }

            // if there is no such directory, create it.
            if (!Directory.Exists(hostRootFolderPath))
            {
                // Creation errors are ignored here; the existence check below decides the outcome.
                try
                {
                    Directory.CreateDirectory(hostRootFolderPath);
                }
                catch (Exception)
                {
                    //just preventing exepection
                }
            }

            // create dir failed, return false
            if (!Directory.Exists(hostRootFolderPath))
            {
                // A specific code tells the caller that the folder, not the file write, failed.
                this.ErrorMessageCode = SDCardMessageBox.MessageCode.Error_DownloadFolderCreateFailed;
                return false;
            }

            string indexFilePath = Path.Combine(hostRootFolderPath, INDEXFILENAME);
            // Backup copy next to the index; it is restored if the write fails and deleted
            // afterwards.
            string tmpIndexFilePath = indexFilePath + ".tmp";

            bool result = true;

            // Resets the code so any false result from here on reports an update failure.
            this.ErrorMessageCode = SDCardMessageBox.MessageCode.Error_UpdateFailed;

            StringBuilder strBuilder = new StringBuilder();

            // One line per entry using IndexData.ToString; LoadIndex parses each line back with
            // the IndexData(string) constructor.
            foreach (IndexData data in DataList)
            {
                strBuilder.AppendLine(data.ToString());
            }

            // existing index file -- copy as .tmp
            if (File.Exists(indexFilePath))
            {
                try
                {
                    // If the backup cannot be made the method returns false before the existing
                    // index is opened, so that file is left untouched.
                    File.Copy(indexFilePath, tmpIndexFilePath, true);
                }
                catch (Exception)
                {
                    //just preventing exepection
                    return false;
                }
            }

            // Open or create the output file.
            try
            {
                // FileMode.Create truncates an existing index, which is why a backup is made
                // first.
                using (FileStream stream = new FileStream(indexFilePath, FileMode.Create, FileAccess.Write))
                {
                    using (StreamWriter writer = new StreamWriter(stream))
                    {
                        writer.Write(strBuilder.ToString());
                        writer.Flush();
                    }
                }
            }
            catch (Exception)
            {
                // no change
                result = false;

                // Copies the backup over the partly written file; a failure of that copy is
                // ignored and the result stays false.
                if (File.Exists(tmpIndexFilePath))
                {
                    try
                    {
                        // recover file
                        File.Copy(tmpIndexFilePath, indexFilePath, true);
                    }
                    catch (Exception)
                    {
                        //just preventing exepection
                    }
                }
            }
            finally
            {
                // delete tmp file
                try
                {
                    // Runs after both success and failure of the write, so no .tmp file is left
                    // behind either way. A leftover .tmp from an earlier run is removed too.
                    if (File.Exists(tmpIndexFilePath))
                    {
                        File.Delete(tmpIndexFilePath);
                    }
                }
                catch (Exception)
                {
                    //just preventing exepection
                }
            }

            // True only when the write succeeded or the path was empty.
            return result;
        }

        /// <summary>
        /// Load PC index from the source.
        /// </summary>
        /// <param name="hostRootFolderPath"></param>
        /// <returns></returns>
        public bool LoadIndex(string hostRootFolderPath)
        {
            // A missing root folder returns false before anything is cleared.
            if (!Directory.Exists(hostRootFolderPath))
            {
                return false;
            }

            // First, clear index data
            DataList.Clear();

            // DataList is already empty at this point even when the index file turns out to be
            // missing.
            string indexPath = Path.Combine(hostRootFolderPath, INDEXFILENAME);

            // If the file does not exist, it should be a normal case, because there may have not yet made a download. Do not display error message.
            if (!File.Exists(indexPath))
            {
                // Returns with DataList empty but LocalList untouched, since it is cleared only
                // when a file exists.
                return true;
            }
            // LocalList is rebuilt below from the entries read from the file.
            this.ClearLocalIndexData();

            try
            {
                String indexText = null;
                using (FileStream fs = new FileStream(indexPath, FileMode.Open, FileAccess.Read))
                {
                    using (StreamReader reader = new StreamReader(fs))
                    {
                        indexText = reader.ReadToEnd();
                    }
                }

                if (indexText == null)
                {
                    return false;
                }

                // AppendLine writes Environment.NewLine, so on Windows each piece keeps a trailing
                // '\r'; the final empty piece after the last newline is skipped below.
                String[] strTextLines = indexText.Split('\n');

                List<IndexData> indexDatas = new List<IndexData>();
                foreach (String line in strTextLines)
                {
                    if (!String.IsNullOrEmpty(line))
                    {
                        // A line the constructor cannot parse throws and aborts the whole load,
                        // returning false with DataList empty and LocalList cleared.
                        indexDatas.Add(new IndexData(line));
                    }
                }

                if (indexDatas.Count > 0)
                {
                    DataList.AddRange(indexDatas);
                    foreach (IndexData indexData in DataList)
                    {
                        // Entries with any download state other than NOTDOWNLOAD get a local entry
                        // rebuilt from the folder name derived from the entry.
                        if (indexData.PcExist != IndexData.DownloadedType.NOTDOWNLOAD)
                        {
                            LocalMovieData localData = new LocalMovieData();
                            // SetLocalIndexData splits this path to recover the start and end
                            // dates and offset, so the folder name must follow its
                            // start_end_offset form.
                            localData.PcFolderPath = Path.Combine(hostRootFolderPath, UtilFunction.GetMoiveFolderName(indexData));
                            localData.Codec = indexData.Codec;
                            localData.RecordType = indexData.RecordType;
                            // Preset so the offset is still correct if the folder name's offset
                            // part fails to parse.
                            localData.DateOffset = indexData.DateOffset;
                            // This creates a separate IndexData key rather than reusing the
                            // DataList entry; Merge later pairs them by the four-field match.
                            this.SetLocalIndexData(localData);
                        }
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Merge file data from SD card with that of PC
        /// </summary>
        /// <param name="isSD"></param>
        /// <returns></returns>
        /// 
        public bool Merge(bool isSD = true, bool isPC = true)
        {
            // Stays true unless the list limit is exceeded.
            bool result = true;
            // set existence on SD card false
            foreach (IndexData data in DataList)
            {
                // Every entry is first marked absent from the card; only movies found in SdList
                // below are marked present again.
                data.SdCardExist = false;
                data.SdcardImageNumber = 0;
            }

            // from SD
            if (this.SdList.Count > 0)
            {
                foreach (IndexData data in this.SdList.Keys)
                {
                    // Static predicate reassigned on each iteration so it captures the current SD
                    // key.
                    sameMovie = (x => x.RecStartDate.CompareTo(data.RecStartDate) == 0 &&
                            x.RecordType == data.RecordType &&
                            x.Codec == data.Codec && x.DateOffset.CompareTo(data.DateOffset) == 0);
                    // Find returns the first entry matching on all four fields.
                    IndexData oldData = DataList.Find(sameMovie);
                    if (oldData != null)
                    {
                        oldData.SdCardExist = true;
                        oldData.SdcardImageNumber = this.SdList[data].ImageList.Count;
                        // The merged entry takes the SD card's data and offset, replacing what was
                        // loaded from the index file.
                        oldData.SdIndexData = this.SdList[data];
                        oldData.DateOffset = oldData.SdIndexData.DateOffset;

                    }
                    else
                    {
                        // The SdList key object itself is added to DataList, so later changes to
                        // that key show in the merged list.
                        DataList.Add(data);
                    }
                }
            }

            // reset "Save to PC"
            foreach (IndexData data in DataList)
            {
                // Every download state is recomputed from LocalList below; entries with no
                // matching local folder end up NOTDOWNLOAD.
                data.PcExist = IndexData.DownloadedType.NOTDOWNLOAD;
            }

            if (LocalList.Count > 0)
            {
                // Optional letter before the two digits; the JPEG pattern accepts names with or
                // without it.
                String filterSequenceChar = @"[E|M|U|T]{0,1}[0-9]{2}";
                Regex regexJpeg = new Regex("^[0-9]{14}-[0-9]{6}-" + filterSequenceChar + "_[0-9]{3}.jpg");
                // H.264 file names must carry the letter before the two digits.
                Regex regexH264 = new Regex("^[0-9]{14}-[0-9]{6}-[E|M|U|T][0-9]{2}_[0-9]{3}.mov");

                foreach (IndexData data in LocalList.Keys)
                {
                    sameMovie = (x => x.RecStartDate.CompareTo(data.RecStartDate) == 0 &&
                            x.RecordType == data.RecordType &&
                            x.Codec == data.Codec && x.DateOffset.CompareTo(data.DateOffset) == 0);
                    IndexData oldData = DataList.Find(sameMovie);

                    if (oldData != null)
                    {
                        // Movies also present on the card are checked file by file; PC-only movies
                        // go to the else branch.
                        if (oldData.SdIndexData != null)
                        {
                            String pattern = "*.jpg";
                            if (data.Codec == BaseMovieData.CodecType.H264)
                            {
                                pattern = "*.mov";
                            }

                            DirectoryInfo dirInfo = new DirectoryInfo(data.LocalIndexData.PcFolderPath);
                            if (!dirInfo.Exists)
                            {
                                // A missing folder skips linking the local data, so PcExist stays
                                // NOTDOWNLOAD and the entry is removed further down unless it is
                                // on the card.
                                continue;
                            }

                            // The wildcard picks the candidate extension; the regex below then
                            // keeps only names in the expected form.
                            FileInfo[] finfos = dirInfo.GetFiles(pattern);
                            List<FileInfo> lstFinfo = new List<FileInfo>(finfos.ToArray());
                            Regex regex = regexJpeg;
                            if (data.Codec == BaseMovieData.CodecType.H264)
                            {
                                regex = regexH264;
                            }

                            // Iterates the original array while removing from the copy, so the
                            // loop is unaffected by the removals.
                            foreach (FileInfo finfo in finfos)
                            {
                                if (!regex.IsMatch(finfo.Name))
                                {
                                    lstFinfo.Remove(finfo);
                                }
                            }
                            // If no file survives the filter, no branch below runs and PcExist
                            // stays NOTDOWNLOAD.
                            finfos = lstFinfo.ToArray();

                            // 1. Determination of full or partial download
                            if (finfos.Length > 0)
                            {
                                // number of downloaded files is not less than the number of files on the SD side
                                if (finfos.Length >= oldData.SdIndexData.ImageList.Count)
                                {
                                    // Declared outside the loop so the check after the loop can
                                    // tell whether every SD image was found.
                                    int i = 0;

                                    // 2. Check each file name
                                    //    I did not use the file name sequence that you get directly from the card because there is a possibility to change it artificially.
                                    for (i = 0; i < oldData.SdIndexData.ImageList.Count; i++)
                                    {
                                        Boolean found = false;

                                        // Make a file name from the time, the id and the extension
                                        String strSdName = String.Empty;
                                        // The expected name fragment is "-", the image time as
                                        // HHmmss, "-", the Id's string form, then the extension.
                                        // It uses the image's raw Date, with no offset applied.
                                        strSdName = "-";
                                        strSdName += oldData.SdIndexData.ImageList[i].Date.ToString("HHmmss");
                                        strSdName += "-" + oldData.SdIndexData.ImageList[i].Id.ToString();
                                        strSdName += pattern.TrimStart('*');

                                        // Substring test against every filtered file, so the cost
                                        // is SD images times files.
                                        for (int j = 0; j < finfos.Length; j++)
                                        {
                                            // compare file name
                                            if (0 <= finfos[j].Name.IndexOf(strSdName))
                                            {
                                                found = true;
                                                break;
                                            }
                                        }

                                        if (!found)
                                        {
                                            // set Download state
                                            oldData.PcExist = IndexData.DownloadedType.DOWNLOADPARTLY;
                                            // The first missing image marks the movie as partly
                                            // downloaded and stops the scan, leaving i below the
                                            // count.
                                            break;
                                        }
                                    }
                                    // Reached with i equal to the count only when every image was
                                    // found. An empty SD image list also lands here, so any
                                    // matching file makes it COMPLETE.
                                    if (i == oldData.SdIndexData.ImageList.Count)
                                    {
                                        // complete download
                                        oldData.PcExist = IndexData.DownloadedType.COMPLETE;
                                    }
                                }
                                // number of downloaded files is less than the number of files on the SD side
                                else if (finfos.Length < oldData.SdIndexData.ImageList.Count)
                                {
                                    // set Download state
                                    oldData.PcExist = IndexData.DownloadedType.DOWNLOADPARTLY;
                                }
                            }
                        }
                        else
                        {
                            // A movie only on the PC counts as completely downloaded. The SD flags
                            // are cleared on the LocalList key, not on the merged entry.
                            oldData.PcExist = IndexData.DownloadedType.COMPLETE;
                            data.SdCardExist = false;
                            data.SdcardImageNumber = 0;
                        }
                        // Links the local data even for partial downloads, and the merged entry
                        // takes the local folder's offset.
                        oldData.LocalIndexData = this.LocalList[data];
                        oldData.DateOffset = oldData.LocalIndexData.DateOffset;
                    }
                    else
                    {
                        // Unmatched local keys join DataList carrying the COMPLETE state set in
                        // SetLocalIndexData.
                        DataList.Add(data);
                    }
                }
            }

            //remove data required deleting from the DataList(if not exist on cf nor not downloaded on pc)
            DataList.RemoveAll(x => (!x.SdCardExist && x.PcExist == IndexData.DownloadedType.NOTDOWNLOAD));
            
            //sort record date timing
            DataList.Sort(new MovieListSorter(MovieListViewColumn.ColumnDataType.RecDate, MovieListSorter.SortDirection.Ascend));

            //limit for 10,000
            if (LIST_LIMITNUMBER < DataList.Count)
            {
                // The caller sees false with this warning code even though the merge itself
                // completed.
                ErrorMessageCode = SDCardMessageBox.MessageCode.Warning_DownloadLimit;
                result = false;
                // After the ascending sort the front holds the oldest recordings. Example: 10,003
                // entries remove the first 3.
                DataList.RemoveRange(0, DataList.Count - LIST_LIMITNUMBER);
            }

            return result;
        }

        /// <summary>
        /// Returns the index data list filtered by the user-specified conditions.
        /// </summary>
        /// <param name="setting"></param>
        public void GetFilteredDataList(FilterSettingData setting, ref List<IndexData> filteredList)
        {
            // A null setting leaves filteredList unchanged, possibly still null.
            if (null == setting)
            {
                return;
            }

            List<IndexData> tmpFilteredList = new List<IndexData>();

            foreach (IndexData data in this.DataList)
            {
                // Period
                if (setting.StartDate != null)
                {
                    DateTime indexLastDate = data.RecLastDate;
                    // Stored dates have the offset subtracted, so adding it back compares in local
                    // time. An entry is dropped when it ends at or before StartDate. Example:
                    // RecLastDate 03:59:59 with offset 9 gives 12:59:59, excluded for a StartDate
                    // of 13:00.
                    if (0 >= DateTime.Compare((indexLastDate.AddHours(data.DateOffset)), setting.StartDate.Value))
                    {
                        continue;
                    }
                }

                if (setting.EndDate != null)
                {
                    // An entry is dropped when it starts at or after EndDate, so only recordings
                    // that overlap the period remain.
                    if (0 <= DateTime.Compare((data.RecStartDate.AddHours(data.DateOffset)), setting.EndDate.Value))
                    {
                        continue;
                    }
                }

                // Codec
                if (0 < setting.Codec.Count)
                {
                    // An empty codec set means no codec filter.
                    if (!setting.Codec.Contains(data.Codec))
                    {
                        continue;
                    }
                }

                // Record mode
                if (0 < setting.RecordType.Count)
                {
                    // An empty record-type set means no record-type filter.
                    if (!setting.RecordType.Contains(data.RecordType))
                    {
                        continue;
                    }
                }

                // Exist in Camera
                if (setting.ExistInCamera != null)
                {
                    // A null ExistInCamera keeps entries whether or not they are on the card.
                    if (setting.ExistInCamera.Value != data.SdCardExist)
                    {
                        continue;
                    }
                }

                // Download
                if (0 < setting.Download.Count)
                {
                    // An empty download set means no download-state filter.
                    if (!setting.Download.Contains(data.PcExist))
                    {
                        continue;
                    }
                }

                tmpFilteredList.Add(data);
            }

            if (null == filteredList)
            {
                // Through the ref parameter the caller receives the new list when it passed null.
                filteredList = new List<IndexData>();
            }

            // Matches are appended, not substituted, so the caller must clear a reused list to get
            // only this filter's result.
            filteredList.AddRange(tmpFilteredList);
        }

    }
}
