/*
 * Sends one fixed card-control query over the HttpProtocol base connection and turns its
 * newline-separated text reply into typed card state: mount and action enums, a managed-info flag,
 * byte capacities exposed in KB, and five per-category write flags. Callers construct it with
 * connection data, call GetResponse, and then read the properties. Until a reply with more than
 * five lines has been parsed, the properties keep the constructor defaults or the values from the
 * previous successful call.
 */
using Selnevel.Common.NetWork;
using System;
using System.Linq;
using System.ComponentModel;
using System.Threading;

namespace Selnevel.RecordedVideoUtility.Logic.Network
{
    /// <summary>
    /// カード制御情報取得用コマンドを送受信する
    /// Name cardctrlはlogical性を持っていないために、IsLogical というフラグは不必要。
    /// </summary>
    public class HttpCardCtrl : HttpProtocol
    {
        // カード制御情報取得用コマンド
        private static readonly string CARDCTRLCOMMAND = "cgi-bin/cardctrl?i=1";

        // カード容量
        private ulong sdCapacity;

        /// <summary>
        /// カード容量
        /// Web APIの仕様では[byte]。このクラスだと[kbyte]で提供する
        /// </summary>
        public ulong SdCapacity
        {
            get
            {
                // Integer division drops the remainder: a stored value of 1048575 bytes reads as
                // 1023, and anything under 1024 reads as 0.
                return sdCapacity / 1024;
            }
        }

        // カード使用容量
        private ulong usedSdCapacity;

        /// <summary>
        /// カード使用容量
        /// Web APIの仕様では[byte]。このクラスだと[kbyte]で提供する
        /// </summary>
        public ulong UsedSdCapacity
        {
            get
            {
                // Same truncating byte-to-KB conversion as SdCapacity, applied to the used amount.
                return usedSdCapacity / 1024;
            }
        }

        /// <summary>
        /// カードのマウント状態
        /// </summary>
        public SdMountStatus MountStatus
        {
            get;
            set;
        }

        /// <summary>
        /// カードの処理状態
        /// </summary>
        public SdActionStatus ActionStatus
        {
            get;
            set;
        }

        /// <summary>
        /// カードの管理情報状態
        /// </summary>
        public bool IsManagedInfoNormal
        {
            get;
            set;
        }

        /// <summary>
        /// カードの記録可否状態(イベント画像の記録可否)
        /// 可能であれば、true、不可能であれば、false
        /// </summary>
        public bool IsEventWritable
        {
            get;
            set;
        }

        /// <summary>
        /// カードの記録可否状態(マニュアル画像の記録可否)
        /// 可能であれば、true、不可能であれば、false
        /// </summary>
        public bool IsManualWritable
        {
            get;
            set;
        }

        /// <summary>
        /// カードの記録可否状態(アップロード画像の記録可否)
        /// 可能であれば、true、不可能であれば、false
        /// </summary>
        public bool IsUploadWritable
        {
            get;
            set;
        }

        /// <summary>
        /// カードの記録可否状態(RecStream画像の記録可否)
        /// 可能であれば、true、不可能であれば、false
        /// </summary>
        public bool IsRecStreamWritable
        {
            get;
            set;
        }
        /// <summary>
        /// カードの記録可否状態(タイマー画像の記録可否)
        /// 可能であれば、true、不可能であれば、false
        /// </summary>
        public bool IsTimerWritable
        {
            get;
            set;
        }

        /// <summary>
        /// カードのマウント状態を表す列挙体
        /// </summary>
        public enum SdMountStatus
        {
            /// <summary>
            /// カード未挿入
            /// </summary>
            NotInsertSd,

            /// <summary>
            /// マウント中
            /// </summary>
            NotMount,

            /// <summary>
            /// マウント完了
            /// </summary>
            Mounted
        }

        /// <summary>
        /// カードの処理状態を表す列挙体
        /// </summary>
        public enum SdActionStatus
        {
            /// <summary>
            /// 通常
            /// </summary>
            Normal = 0,

            /// <summary>
            /// 再構成中
            /// </summary>
            Reconstructing = 1,

            /// <summary>
            /// データ削除中
            /// </summary>
            Deleting = 2,

            /// <summary>
            /// ファイルリスト作成中
            /// </summary>
            MakeingFilelist = 3
        }

        /// <summary>
        /// Each key is searched as a substring anywhere in a reply line. The first line containing
        /// it supplies the value, after every occurrence of the key is removed and the rest is
        /// trimmed.
        /// </summary>
        private static readonly string KEY_MOUNT = "sdst";
        private static readonly string KEY_ACTION = "sdac";
        private static readonly string KEY_MANAGEDINFO = "sdmi";
        private static readonly string KEY_CAPACITY = "sdcc";
        private static readonly string KEY_USEDCAPACITY = "sduc";
        private static readonly string KEY_IMAGESAVING = "sddr";

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public HttpCardCtrl(ConnectionData connectData)
            : base(connectData)
        {
            // BackgroundWorkerのコンストラクタにバックグラウンドで行う処理を行います宣言する必要があります。
            backgroundWorker = new BackgroundWorker();
            
            // 初期化
            this.MountStatus = SdMountStatus.NotInsertSd;
            // The five write flags are not set here, so they stay false until a reply carries a
            // status string of at least five characters; both capacities stay 0 until the first
            // successful parse.
            this.ActionStatus = SdActionStatus.Normal;
            this.IsManagedInfoNormal = true;
        }
        /// <summary>
        /// 情報を取得する
        /// </summary>
        /// <returns>情報の取得に成功したならtrue
        ///          それ以外はfalse</returns>
        public bool GetResponse()
        {
            bool result = false;
            
            try
            {
                RequestSettings req = new RequestSettings();

                // コマンドの送信
                if (!Connect(CARDCTRLCOMMAND, req))
                {
                    // A failed Connect returns false and leaves every property unchanged.
                    return result;
                }

                // レスポンスの受け取り
                string response = this.ReadAllString();
                // valueを解析
                string[] values = response.Split('\n');

                // 値を設定
                if (values.Length > 5)
                {
                    // マウント状態
                    string sdmount = values.First(x => x.IndexOf(KEY_MOUNT) >= 0).Replace(KEY_MOUNT, string.Empty).Trim();
                    // 処理状態
                    string sdaction = values.First(x => x.IndexOf(KEY_ACTION) >= 0).Replace(KEY_ACTION, string.Empty).Trim();
                    // MANAGEDINFO
                    string sdmanagedinfo = values.First(x => x.IndexOf(KEY_MANAGEDINFO) >= 0).Replace(KEY_MANAGEDINFO, string.Empty).Trim();
                    // カード容量
                    string sdcapacity = values.First(x => x.IndexOf(KEY_CAPACITY) >= 0).Replace(KEY_CAPACITY, string.Empty).Trim();
                    // カード使用容量
                    string sdusedcapacity = values.First(x => x.IndexOf(KEY_USEDCAPACITY) >= 0).Replace(KEY_USEDCAPACITY, string.Empty).Trim();
                    // 0手前から、RecStream, Upload, Event、Timer、Manual
                    string sdimagewrite = values.First(x => x.IndexOf(KEY_IMAGESAVING) >= 0).Replace(KEY_IMAGESAVING, string.Empty).Trim();

                    // First throws InvalidOperationException when no line contains a key, and
                    // Convert throws on non-numeric text; either exception reaches the catch and
                    // is rethrown. The assignments run in this order, so a throw partway leaves
                    // earlier properties already updated. The int cast does not validate, so a
                    // value such as 7 yields an SdMountStatus with no named member.
                    this.MountStatus = (SdMountStatus)Convert.ToInt32(sdmount);
                    this.ActionStatus = (SdActionStatus)Convert.ToInt32(sdaction);
                    // Only the exact five-character text 00000 counts as normal; any other text,
                    // including an empty remainder, sets false.
                    this.IsManagedInfoNormal = sdmanagedinfo == "00000" ? true : false;
                    // Stored in bytes as received; ToUInt64 throws on negative or non-numeric
                    // text. Example: 1048576 here makes SdCapacity return 1024.
                    this.sdCapacity = Convert.ToUInt64(sdcapacity);
                    this.usedSdCapacity = Convert.ToUInt64(sdusedcapacity);

                    // A shorter or empty status string skips all five flags, leaving their earlier
                    // values in place while the method still returns true.
                    if (!string.IsNullOrEmpty(sdimagewrite) && 5 <= sdimagewrite.Length)
                    {
                        // Only the character '0' means writable; any other character at a position
                        // sets that flag false.
                        this.IsRecStreamWritable = sdimagewrite[0] == '0' ? true : false;
                        this.IsUploadWritable = sdimagewrite[1] == '0' ? true : false;
                        this.IsEventWritable = sdimagewrite[2] == '0' ? true : false;
                        this.IsTimerWritable = sdimagewrite[3] == '0' ? true : false;
                        this.IsManualWritable = sdimagewrite[4] == '0' ? true : false;
                    }

                    result = true;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            
            // Stays false when the reply split into five or fewer lines, in which case nothing was
            // assigned.
            return result;
        }
    }
}
