/*
 * Reads timestamps and image sizes from JPEG data. The two timestamp overloads run the same
 * fixed-offset read, one on a file and one on a byte array: big-endian seconds since the Unix
 * epoch at bytes 18–21, a signed 16-bit value at bytes 22–23 returned as offset, and a millisecond
 * count at bytes 40–41 added to the seconds. A read past the end is caught and gives false, with a
 * MinValue date and zero offset. The size overload scans marker bytes for a matching FF E0 segment
 * and gives up at the first FF DA.
 */
using System;
using System.IO;
using System.Windows;

namespace Selnevel.RecordedVideoUtility.Logic.Util
{
    /// <summary>
    /// JPEGデータ処理用の関数を提供する
    /// </summary>
    class JpegUtil
    {
        /// <summary>
        /// This is the epoch for the seconds stored at bytes 18–21.
        /// </summary>
        private static readonly DateTime dtStartPoint = new DateTime(1970, 1, 1, 0, 0, 0);

        /// <summary>
        /// JPEGのヘッダを読み取る
        /// </summary>
        /// <param name="jpegPath">JPEGのパス</param>
        /// <returns>true:成功 false:失敗</returns>
        public static bool ReadHeader(string jpegPath, out DateTime date, out short offset)
        {
            bool ret = true;
            date = DateTime.MinValue;
            offset = 0;

            try
            {
                UInt64 dataTrans = 0;
                UInt64 dataTrans2 = 0;

                using (FileStream fs = new FileStream(jpegPath, FileMode.Open, FileAccess.Read))
                {
                    using (BinaryReader br = new BinaryReader(fs))
                    {
                        int i;
                        // 時刻領域までジャンプ
                        for (i = 0; i < 18; i++)
                        {

                            // Bytes 0–17 are skipped.
                            dataTrans = br.ReadByte();
                        }

                        //  2秒単位の年、月、日、時刻データ
                        // x2 ... 上位1byte
                        // x1 ... 下位1byte
                        // こんな感じで4byteをビットシフト。こうしないとなぜかビットシフトのデータがおかしくなる
                        dataTrans2 = br.ReadByte();
                        dataTrans = dataTrans2 << 24;

                        dataTrans2 = br.ReadByte();
                        dataTrans = dataTrans + (dataTrans2 << 16);

                        dataTrans2 = br.ReadByte();
                        dataTrans = dataTrans + (dataTrans2 << 8);

                        dataTrans = dataTrans + br.ReadByte();

                        // Bytes 00 00 0E 10 give 3600 seconds, one hour after the epoch.
                        DateTime startTime = new DateTime(dtStartPoint.Ticks + (long)(dataTrans * 10000000));

                        dataTrans2 = br.ReadByte();
                        dataTrans = dataTrans2 << 8;
                        dataTrans = dataTrans + br.ReadByte();
                        // The value is cast unchecked to a signed short, so 0xFFC4 becomes -60. It
                        // is returned as is and not applied to date.
                        offset = (Int16)dataTrans;

                        // 時刻領域までジャンプ
                        for (i = 0; i < 16; i++)
                        {

                            // These sixteen reads skip bytes 24–39.
                            dataTrans = br.ReadByte();
                        }
                        // さらに時刻領域からジャンプ
                        // 単位ms
                        dataTrans2 = br.ReadByte();
                        dataTrans = dataTrans2 << 8;

                        dataTrans = dataTrans + br.ReadByte();

                        // Milliseconds become ticks by multiplying by 10,000, so bytes 01 F4 add
                        // 500 ms.
                        date = new DateTime(startTime.Ticks + (long)(dataTrans * 10000));
                    }
                }
            }
            catch (Exception ex)
            {
                ret = false;
            }
            return ret;
        }

        /// <summary>
        /// JPEGのヘッダを読み取る
        /// </summary>
        /// <param name="imageData">JPEGデータ</param>
        /// <returns>true:成功 false:失敗</returns>
        public static bool ReadHeader(byte[] imageData, out DateTime date, out short offset)
        {
            bool ret = true;
            date = DateTime.MinValue;
            offset = 0;

            try
            {
                UInt64 dataTrans = 0;
                UInt64 dataTrans2 = 0;

                // Uses the same layout as the file overload. A null array makes the MemoryStream
                // constructor throw, which is caught and returns false.
                using (MemoryStream ms = new MemoryStream(imageData))
                {
                    using (BinaryReader br = new BinaryReader(ms))
                    {
                        int i;
                        // 時刻領域までジャンプ
                        for (i = 0; i < 18; i++)
                        {

                            dataTrans = br.ReadByte();
                        }

                        //  2秒単位の年、月、日、時刻データ
                        // x2 ... 上位1byte
                        // x1 ... 下位1byte
                        // こんな感じで4byteをビットシフト。こうしないとなぜかビットシフトのデータがおかしくなる
                        dataTrans2 = br.ReadByte();
                        dataTrans = dataTrans2 << 24;

                        dataTrans2 = br.ReadByte();
                        dataTrans = dataTrans + (dataTrans2 << 16);

                        dataTrans2 = br.ReadByte();
                        dataTrans = dataTrans + (dataTrans2 << 8);

                        dataTrans = dataTrans + br.ReadByte();

                        DateTime startTime = new DateTime(dtStartPoint.Ticks + (long)(dataTrans * 10000000));

                        dataTrans2 = br.ReadByte();
                        dataTrans = dataTrans2 << 8;
                        dataTrans = dataTrans + br.ReadByte();
                        offset = (Int16)dataTrans;

                        // 時刻領域までジャンプ
                        for (i = 0; i < 16; i++)
                        {

                            dataTrans = br.ReadByte();
                        }
                        // さらに時刻領域からジャンプ
                        // 単位ms
                        dataTrans2 = br.ReadByte();
                        dataTrans = dataTrans2 << 8;
                        dataTrans = dataTrans + br.ReadByte();

                        date = new DateTime(startTime.Ticks + (long)(dataTrans * 10000));
                    }
                }
            }
            catch (Exception ex)
            {
                ret = false;
            }
            return ret;
        }


        /// <summary>
        /// jpegのヘッダから画像のサイズを読み取る
        /// </summary>
        /// <param name="jpegImageData">jpegデータ</param>
        /// <returns>true:成功 false:失敗</returns>
        public static bool ReadHeader(byte[] jpegImageData, out Size size)
        {
            // Size.Empty is returned with false when no matching segment is found.
            size = Size.Empty;

            for (int i = 0; i + 8 < jpegImageData.Length; i++)
            {
                if (jpegImageData[i] == 0xFF)
                {
                    // JPEGファイルの各セグメントの先頭は FF E0の値からはじまり マーカーのIDを含む
                    if (jpegImageData[i + 1] == 0xE0 && jpegImageData[i + 4] == 0x56 && jpegImageData[i + 5] == 0x42)
                    {
                        // In a matching segment, width is big-endian at marker +34 and +35 and
                        // height at +36 and +37, so bytes 02 80 and 01 E0 give 640 by 480.
                        int iWidth = (jpegImageData[i + 34] << 8) + jpegImageData[i + 35];
                        int iHeight = (jpegImageData[i + 36] << 8) + jpegImageData[i + 37];
                        size = new Size((double)iWidth, (double)iHeight);
                        return true;
                    }
                    else if (jpegImageData[i + 1] == 0xDA)
                    {
                        // FF DA starts the scan data, so no header segment can follow and the
                        // search gives up.
                        return false;
                    }
                }
            }
            return false;
        }
    }
}
