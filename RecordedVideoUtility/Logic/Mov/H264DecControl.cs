/*
 * Declares the entry points of a native H.264 decoding library as static P/Invoke methods, each
 * bound by name to H264DecodeController.dll with default marshalling. The manager in this program
 * drives them in a fixed order: load the library, register the decoded-image callback, initialise
 * with a queue size, push the SPS and PPS buffers and decode them, start decoding at a frame
 * index, then push NAL payloads with PutData while polling GetDecodeStatus and GetReaderQueueSize,
 * and finally StopDecode and DecodeTerm. Decoded frames come back to managed code only through the
 * registered callback.
 */
using System.Runtime.InteropServices;

namespace Selnevel.RecordedVideoUtility.Logic.Mov
{
    /// <summary>
    /// Holds no state of its own because every member is static; H264DecoderManager creates an
    /// instance only as a marker that a decode session has been set up, and a non-null reference
    /// tells its StopDecode that native teardown is still due.
    /// </summary>
    internal class H264DecControl
    {
        /// <summary>
        /// デコードライブラリをロードします
        /// </summary>
        [DllImport("H264DecodeController.dll")]
        public static extern bool LoadDecLib();

        /// <summary>
        /// デコードライブラリを開放します
        /// </summary>
        [DllImport("H264DecodeController.dll")]
        public static extern void FreeDecLib();

        /// <summary>
        /// デコーダ用のタスクを初期化します。
        /// ※ LoadDecLibの後に呼び出してください。
        /// </summary>
        /// <return>結果</return>
        [DllImport("H264DecodeController.dll")]
        public static extern bool DecodeInit(int queueSize);

        /// <summary>
        /// デコーダの初期化を終了します。
        /// ※ 事前にDecodeInitで初期化されている必要があります。
        /// </summary>
        [DllImport("H264DecodeController.dll")]
        public static extern void DecodeTerm();

        /// <summary>
        /// 動画ファイルのSPSPPSデータを設定する
        /// </summary>
        /// <param name="buf">バッファ</param>
        /// <param name="size">バイト数</param>
        [DllImport("H264DecodeController.dll")]
        public static extern void PutSPSPPSData_Rec(byte[] buf, int size);

        /// <summary>
        /// SPSPPSデータをデコードする
        /// </summary>
        [DllImport("H264DecodeController.dll")]
        public static extern void DecodeSPSPPS();

        /// <summary>
        /// NALデータを設定する
        /// </summary>
        /// <param name="buf">バッファ</param>
        /// <param name="index">バッファのオフセット</param>
        /// <param name="size">バイト数</param>
        [DllImport("H264DecodeController.dll")]
        public static extern void PutData(byte[] buf, int index, int size);

        /// <summary>
        /// NALデータのデコードを指定フレームから開始する
        /// </summary>
        /// <param name="startFrameIndex">デコード対象フレームインデックス．MPEG4Parserで動画ファイルを解析して得られたフレームインデックス．</param>
        /// <param name="decodeFrameLength">デコードフレーム数．1フレーム目からデコードを開始する場合、動画ファイル中で最もフレーム数が少ないトラックの全フレーム数．それ以外の場合、1以上の値を入力．開始フレームから終了時点までの全フレーム数を超えた値を指定して入力しても無視される．</param>
        /// <returns>バインダ実行処理結果</returns>
        [DllImport("H264DecodeController.dll")]
        public static extern bool StartDecodeIndex(int startFrameIndex, int decodeFrameLength);

        /// <summary>
        /// NALデータのデコードを停止する
        /// </summary>
        [DllImport("H264DecodeController.dll")]
        public static extern void StopDecode();

        /// <summary>
        /// Like the other bool results here, the return value is marshalled by default as a 4-byte
        /// Win32 BOOL, so the native function must return a 32-bit value.
        /// </summary>
        [DllImport("H264DecodeController.dll")]
        public static extern bool IsPause();

        /// <summary>
        /// 動画ファイルのデコード中は、デコードを一時停止／再開する
        /// </summary>
        /// <param name="isPause">True:デコード中の場合に一時停止する、False:デコードを再開する</param>
        /// <returns>バインダ実行処理結果</returns>
        [DllImport("H264DecodeController.dll")]
        public static extern bool SetPause(bool isPause);

        /// <summary>
        /// デコードの状態を返す
        /// </summary>
        /// <returns>0…停止中、1…デコード中, -1...失敗</returns>
        [DllImport("H264DecodeController.dll")]
        public static extern int GetDecodeStatus();

        /// <summary>
        /// Readerの残りキューサイズを返す
        /// </summary>
        /// <returns>サイズ</returns>
        [DllImport("H264DecodeController.dll")]
        public static extern int GetReaderQueueSize();

        // 画像取得コールバックを受けるデリゲートの定義
        public delegate void DecodedImageAndTimeCallback(DecodedImageInfo imageInfo);

        /// <summary>
        /// 画像表示コールバックの登録関数
        /// </summary>
        /// <param name="callback">コールバック</param>
        [DllImport("H264DecodeController.dll")]
        public static extern void SetDecodedImageAndTimeCallback([MarshalAs(UnmanagedType.FunctionPtr)] DecodedImageAndTimeCallback callback);
    }
}
