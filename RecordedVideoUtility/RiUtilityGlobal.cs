/*
 * Holds process-wide state in one static instance: the connection data, the card-status and
 * camera-communication objects built on it, the index manager and the download root folder.
 * Initialize must run before those objects are used, because it creates the connection data first
 * and passes it to the two objects that depend on it. HostDownloadFolderPath derives a per-host
 * subfolder under the download root. DoEvents lets pending dispatcher work run from inside a long
 * operation on the UI thread.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;
using Selnevel.Common.NetWork;
using Selnevel.RecordedVideoUtility.Logic;
using Selnevel.RecordedVideoUtility.Logic.Network;

namespace Selnevel.RecordedVideoUtility
{
    /// <summary>
    /// プラグイン全体で使用するグローバル情報を格納するクラス
    /// </summary>
    class RiUtilityGlobal
    {
        // 唯一のインスタンスをあらかじめ用意しておく
        public static RiUtilityGlobal Instance = new RiUtilityGlobal();

        private static DispatcherOperationCallback cb;

        /// <summary>
        /// 通信機能
        /// </summary>
        public ConnectionData ConnectionData
        {
            get;
            set;
        }

        /// <summary>
        /// カード状態管理クラス
        /// </summary>
        public HttpCardCtrl CardStatus
        {
            get;
            set;
        }

        /// <summary>
        /// カメラ通信制御の状態管理
        /// </summary>
        public CameraCommunicator CameraCommunicator
        {
            get;
            set;
        }

        /// <summary>
        /// Index.xmlの情報管理クラス
        /// </summary>
        public IndexManager IndexMng
        {
            get;
            set;
        }

        /// <summary>
        /// ダウンロード先フォルダパス
        /// </summary>
        public string DownloadRootFolderPath
        {
            get;
            set;
        }

        /// <summary>
        /// ホスト単位のダウンロードフォルダパス
        /// </summary>
        public string HostDownloadFolderPath
        {
            get
            {
                string path = string.Empty;
                // Without a root folder or host name the path stays empty, so callers get an empty
                // string rather than a partial path.
                if (!string.IsNullOrEmpty(DownloadRootFolderPath) && ConnectionData != null && !string.IsNullOrEmpty(ConnectionData.HostName))
                {
                    // IPv6対応
                    // ダウンロード先フォルダのフォルダ名用
                    string hostName = string.Empty;
                    string[] array_hostName = ConnectionData.HostName.Split(':');
                    // A name with more than one colon and no leading '[' is treated as a bare IPv6
                    // address. It is kept whole unless it splits into more than 8 pieces, in which
                    // case the last piece is dropped; for example "fe80::1" stays whole.
                    if (array_hostName.Length > 2 && !ConnectionData.HostName.StartsWith("["))
                    {
                        hostName = array_hostName.Length > 8 ? string.Join(string.Empty, array_hostName, 0, array_hostName.Length - 1) : ConnectionData.HostName;
                    }
                    else
                    {
                        hostName = array_hostName.Length > 1 ? string.Join(string.Empty, array_hostName, 0, array_hostName.Length - 1) : ConnectionData.HostName;
                    }

                    // ファイル保存禁止文字を消去
                    foreach (char c in System.IO.Path.GetInvalidFileNameChars()) hostName = hostName.Replace(c.ToString(), "");
                    // Characters the platform forbids in file names or paths are removed. On
                    // Windows this strips any remaining colons, so "fe80::1" becomes "fe801".
                    foreach (char c in System.IO.Path.GetInvalidPathChars()) hostName = hostName.Replace(c.ToString(), "");

                    path = System.IO.Path.Combine(DownloadRootFolderPath,hostName);
                }
                return path;
            }
        }

        // 他クラスからnewできないようにしておく
        private RiUtilityGlobal()
        {

        }

        /// <summary>
        /// 初期化処理
        /// </summary>
        /// <returns></returns>
        public bool Initialize()
        {
            ConnectionData = new ConnectionData();
			// Both constructors receive the ConnectionData assigned just above through Instance,
			// so it must be created first.
			CardStatus = new HttpCardCtrl(RiUtilityGlobal.Instance.ConnectionData);
            CameraCommunicator = new CameraCommunicator(RiUtilityGlobal.Instance.ConnectionData);
            IndexMng = new IndexManager();
            return true;
        }

        /// <summary>
        /// DoEventsメソッドを呼び出します。
        /// </summary>
        /// <date>2011-01-14</date>
        public static void DoEvents()
        {
            // The frame runs as a nested message loop. A Background-priority callback queued for
            // it clears Continue, so the loop exits only after pending work of higher priority,
            // such as input and rendering, has been processed.
            var frame = new DispatcherFrame();
            var operFrame = 
                new DispatcherOperationCallback((f) => 
                          {
                              ((DispatcherFrame)f).Continue = false;
                              return null;
                          });
            
            var oper = 
                Dispatcher.CurrentDispatcher.BeginInvoke(
                      DispatcherPriority.Background, operFrame, frame);

            Dispatcher.PushFrame(frame);
            // If the frame ended before the callback ran, the still-queued callback is aborted so
            // it does not stay in the queue.
            if (oper.Status != DispatcherOperationStatus.Completed )
                oper.Abort();
        }
    }
}
