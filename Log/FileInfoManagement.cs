/*
 * Reads a local log file as UTF-8 text and checks its size and line format, returning success as a
 * bool and the reason as a message code through ref parameters.
 */
using System;
using System.Text;
using System.IO;

namespace Selnevel.AdminTool.Log
{
    public class FileInfoManagement
    {
        /// <summary>
        /// 40 * 1024 * 1024 = 41,943,040 bytes.
        /// </summary>
        private const int FILE_SIZE_MAX = 40 * 1024 * 1024;

        public FileInfoManagement()
        {
        }

        /// <summary>
        /// On success logFileStr receives the text up to the last CRLF; on the rejections before
        /// the read it is left as the caller passed it, and on an exception it is set empty.
        /// </summary>
        public bool ReadLogFile(string fileName, 
                                    ref string logFileStr, 
                                        ref LogMessageBox.MessageCode msgCode)
        {
            StreamReader reader = null;
            string logStr = string.Empty;
            msgCode = LogMessageBox.MessageCode.None;

            try
            {
                FileInfo fileInfo = new FileInfo(fileName);

                if (fileInfo.Length > FILE_SIZE_MAX)
                {
                    msgCode = LogMessageBox.MessageCode.Error_LVFileOpenFailed;
                    return false;
                }
                else if (fileInfo.Length == 0)
                {
                    // An empty file counts as success with no text.
                    msgCode = LogMessageBox.MessageCode.None;
                    return true;
                }

                // ファイルOPEN
                reader = new StreamReader(fileName,
                                            System.Text.Encoding.UTF8);
                // ファイルリード
                logStr = reader.ReadToEnd();
                // Content made only of CR and LF characters has no lines, so it is rejected as an
                // invalid format.
                if (logStr.Trim(new Char[] { '\r', '\n' }).Length == 0)
                {
                    msgCode = LogMessageBox.MessageCode.Warning_LVFileFormatInvalid;
                    return false;
                }
                // Text after the last CRLF is treated as an incomplete line and dropped; a file
                // with no CRLF at all is invalid.
                int lastLineIndex = logStr.LastIndexOf("\r\n");
                if (lastLineIndex == -1)
                {
                    msgCode = LogMessageBox.MessageCode.Warning_LVFileFormatInvalid;
                    return false;
                }
                logFileStr = logStr.Substring(0, lastLineIndex);
            }
            catch
            {
                logFileStr = String.Empty;
                msgCode = LogMessageBox.MessageCode.Error_LVFileOpenFailed;
                return false;
            }
            finally
            {
                // The reader is closed on every path, including the early returns inside the try.
                if (reader != null)
                {
                    reader.Close();
                }
            }
            return true;
        }
    }
}
