/*
 * Reads a creation time and a duration from a movie file's header. It scans byte by byte for the
 * ASCII tag mvhd, then reads big-endian fields at fixed distances after it. Any failure is caught,
 * including reaching the end of the file before the tag or a zero time scale, and ReadHeader then
 * returns false with date and duration left at their MinValue defaults.
 */
using System;
using System.IO;

namespace Selnevel.RecordedVideoUtility.Logic.Util
{
    /// <summary>
    /// H.264データ処理用の関数を提供する
    /// </summary>
    class H264Util
    {
        /// <summary>
        /// The creation-time seconds are counted from this epoch.
        /// </summary>
        private static readonly DateTime dtStartPoint = new DateTime(1904, 1, 1, 0, 0, 0);

        /// <summary>
        /// H.264のヘッダを読み取る
        /// </summary>
        /// <param name="h264Path">H.264のパス</param>
        /// <returns>true:成功 false:失敗</returns>
        public static bool ReadHeader(string h264Path, out DateTime date, out TimeSpan duration)
        {
            bool ret = true;
            date = DateTime.MinValue;
            duration = TimeSpan.MinValue;

            try
            {
                long dataTrans = 0;
                long dataTrans2 = 0;

                using (FileStream fs = new FileStream(h264Path, FileMode.Open, FileAccess.Read))
                {
                    using (BinaryReader br = new BinaryReader(fs))
                    {
                        // 固定値 ヘッダ終点の探知
                        UInt32 byLong1 = 0x6D;      //mvhd
                        UInt32 byLong2 = 0x76;
                        UInt32 byLong3 = 0x68;
                        UInt32 byLong4 = 0x64;      //mvhd

                        // ヘッダを調べる
                        // " mvhd "文字列を見つける
                        bool blnStart = false;

                        // A mismatch restarts the scan at the following byte. If the tag never
                        // appears, ReadByte throws at the end of the stream and the method returns
                        // false.
                        while (!blnStart)
                        {
                            dataTrans2 = br.ReadByte();
                            if (dataTrans2 == byLong1)
                            {
                                dataTrans2 = br.ReadByte();
                                if (dataTrans2 == byLong2)
                                {
                                    dataTrans2 = br.ReadByte();
                                    if (dataTrans2 == byLong3)
                                    {
                                        dataTrans2 = br.ReadByte();
                                        if (dataTrans2 == byLong4)
                                        {
                                            // 見つけたのでブレーク
                                            blnStart = true;
                                        }
                                    }
                                }
                            }
                        }
                        int i;
                        // The eight bytes right after the tag are skipped; the next four form the
                        // creation time.
                        for (i = 0; i < 8; i++)
                        {
                            dataTrans = br.ReadByte();
                        }
                        // 作成時間
                        dataTrans2 = br.ReadByte();
                        dataTrans = dataTrans2 << 24;
                        dataTrans2 = br.ReadByte();
                        dataTrans = dataTrans + (dataTrans2 << 16);
                        dataTrans2 = br.ReadByte();
                        dataTrans = dataTrans + (dataTrans2 << 8);
                        dataTrans = dataTrans + br.ReadByte();

                        // Seconds become ticks by multiplying by 10,000,000, so a value of 3600
                        // places the date one hour after the epoch.
                        date = new DateTime(dtStartPoint.Ticks + dataTrans * 10000000);

                        // Four more bytes are skipped. Two big-endian 32-bit values follow: units
                        // per second, then the length in those units.
                        for (i = 0; i < 4; i++)
                        {
                            dataTrans = br.ReadByte();
                        }

                        /////////////////////////////////////////////
                        // 固定単位タイムの解像度
                        //	     1 / 10000000 s  
                        // 何単位タイムのサイズ
                        dataTrans2 = br.ReadByte();
                        dataTrans = dataTrans2 << 24;
                        dataTrans2 = br.ReadByte();
                        dataTrans = dataTrans + (dataTrans2 << 16);
                        dataTrans2 = br.ReadByte();
                        dataTrans = dataTrans + (dataTrans2 << 8);
                        dataTrans = dataTrans + br.ReadByte();
                        UInt64 timeScale = (UInt64)dataTrans;

                        // 今の数（画像サイズ）
                        dataTrans2 = br.ReadByte();
                        dataTrans = dataTrans2 << 24;
                        dataTrans2 = br.ReadByte();
                        dataTrans = dataTrans + (dataTrans2 << 16);
                        dataTrans2 = br.ReadByte();
                        dataTrans = dataTrans + (dataTrans2 << 8);
                        dataTrans = dataTrans + br.ReadByte();
                        // Integer division keeps whole seconds only: 90500 units at 1000 per
                        // second gives 90 seconds, and a scale of zero throws, so the method
                        // returns false.
                        ulong durationUnits = (ulong)dataTrans;
                        // 現在画像サイズ/1秒間単位数
                        duration = new TimeSpan((long)(durationUnits / timeScale) * 10000000);
                    }
                }
            }
            catch (Exception ex)
            {
                ret = false;
            }
            return ret;
        }
    }
}
