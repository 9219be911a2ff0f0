/*
 * Routes recorded-video requests to one camera connection, choosing a helper by recording type:
 * STRM goes through the shared Exmem object, and every other type goes through exFileData for
 * reads or exFileDelete for deletes. Lock opens Exmem and then locks it, and Unlock undoes both in
 * reverse order, so Exmem-based calls belong between the two. When a non-STRM read fails,
 * cameraCommunicationResult takes the failure result from exFileData. CheckSdStatus refreshes the
 * global card status and turns it into a single message code.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using Selnevel.Common.NetWork;
using Selnevel.RecordedVideoUtility.Data;
using Selnevel.RecordedVideoUtility.Logic.Network;


namespace Selnevel.RecordedVideoUtility.Logic
{
    internal class CameraCommunicator
    {
        public const int CONNECT_TIMEOUT = 300000;

        public enum CameraCommunicationResult
        {
            Success,
            ConnectingFailed,
            FileTypeChange
        }

        /// <summary>
        /// STRM reads and deletes go through this instance, so replacing it through the setter
        /// redirects them.
        /// </summary>
        public WvHttpExmem Exmem { get; set; }

        public CameraCommunicationResult cameraCommunicationResult { get; set; }

        private WvDataExFileData exFileData;
        private WvDataExFileDelete exFileDelete;
        private Logic.Network.RecordAdmin Admin;

        /// <summary>
        /// Translates recording types for exFileDelete. STRM has no entry because DeleteMovie sends
        /// it to Exmem, and any other type missing here makes the lookup throw
        /// KeyNotFoundException.
        /// </summary>
        private Dictionary<BaseMovieData.RecType, ExFileType> typeMapping =
            new Dictionary<BaseMovieData.RecType, ExFileType>()
            {
                {BaseMovieData.RecType.EVNT, ExFileType.E},
                {BaseMovieData.RecType.MANL, ExFileType.M},
                {BaseMovieData.RecType.OTHR, ExFileType.O},
                {BaseMovieData.RecType.TIMR, ExFileType.T},
                {BaseMovieData.RecType.UPLD, ExFileType.U}
            };

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="connectionData">录像机信息</param>
        public CameraCommunicator(Selnevel.Common.NetWork.ConnectionData connectionData)
        {
            // All four helpers get the same connectionData, so they all talk to the same camera.
            Exmem = new WvHttpExmem(connectionData);
            exFileData = new WvDataExFileData(connectionData);
            exFileDelete = new WvDataExFileDelete(connectionData);
            Admin = new RecordAdmin(connectionData);
        }

        /// <summary>
        /// 锁定
        /// 初始化流程
        /// </summary>
        /// <returns>错误信息</returns>
        public int Lock()
        {
            int ret = 0;

            // If Open fails, Lock is never attempted and CODE_ERROR_501 is returned as an int.
            // Otherwise the result of Exmem.Lock is returned as an int.
            try
            {
                // Open exmem at first
                if (!Exmem.Open())
                {
                    return (int)WvHttpExmem.ErrorCode.CODE_ERROR_501;
                }

                // Access block count information
                ret = (int)Exmem.Lock();
            }
            catch (Exception e)
            {
                // System exception
                throw e;
            }

            return ret;
        }

        /// <summary>
        /// 解锁
        /// 解锁流程
        /// </summary>
        public void Unlock()
        {
            // Unlock runs before Close. Any exception is swallowed, so a throw from Unlock also
            // skips Close, and the caller gets no signal either way.
            try
            {
                // Unlock exmem lock flag at first
                Exmem.Unlock();

                // Close exmem
                Exmem.Close();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// 将对象id对应的文件写入文件到指定文件id
        /// 
        /// id范围：   strm:0-65535
        ///            event,manual,other,timer,upload:["type"]["year"](4位数)["month"](1位数,16机制，一位16进制数)["date"]
        /// </summary>
        /// <param name="id">对应文件id</param>
        /// <param name="dstFilePath">写入文件位置</param>
        /// <returns></returns>
        public bool GetFileData(BaseMovieData.RecType type, string id, string dstFilePath)
        {
            // Unlike the other two overloads, this one does not reset cameraCommunicationResult.
            // After a STRM failure it still holds whatever an earlier call left there.
            bool ret = false;

            try
            {
                if (type == BaseMovieData.RecType.STRM)
                {
                    ret = Exmem.GetFile(id, dstFilePath);
                }
                else
                {
                    // Get movie data from camera
                    ret = exFileData.GetFile(id, dstFilePath);
                    if (!ret)
                    {
                        cameraCommunicationResult = exFileData.cameraCommunicationResult;
                    }
                }
            }
            catch (Exception e)
            {
                // System exception
                throw e;
            }

            return ret;
        }

        /// <summary>
        /// 将对象id对应的文件写入指定缓冲区
        /// 
        /// id范围：   strm:0-65535
        ///            event,manual,other,timer,upload:["type"]["year"](4位数)["month"](1位数,16机制，一位16进制数)["date"]
        /// </summary>
        /// <param name="type">文件类型</param>
        /// <param name="codecType">编码类型</param>
        /// <param name="id">对应文件id</param>
        /// <param name="imageData">写入数据位置</param>
        /// <returns></returns>
        public bool GetFileData(BaseMovieData.RecType type, BaseMovieData.CodecType codecType, string id, ref byte[] imageData)
        {
            bool ret = false;

            // If get file failed, return ConnectingFailed state
            cameraCommunicationResult = CameraCommunicationResult.ConnectingFailed;

            try
            {
                if (type == BaseMovieData.RecType.STRM)
                {
                    ret = Exmem.GetFile(id, ref imageData);
                }
                else
                {
                    // Get movie data from camera
                    ret = exFileData.GetFile(codecType, id, ref imageData);
                    if (!ret)
                    {
                        cameraCommunicationResult = exFileData.cameraCommunicationResult;
                    }
                }

                // If imageData is null, return false
                if (imageData == null || imageData.Length == 0)
                {
                    return false;
                }
            }
            catch (Exception e)
            {
                // System exception
                throw e;
            }

            return ret;
        }


        /// <summary>
        /// 将对象id对应的文件写入指定缓冲区
        /// 
        /// id范围：   strm:0-65535
        ///            event,manual,other,timer,upload:["type"]["year"](4位数)["month"](1位数,16机制，一位16进制数)["date"]
        /// </summary>
        /// <param name="type">文件类型</param>
        /// <param name="id">对应文件id</param>
        /// <param name="dstFilePath">写入文件位置</param>
        /// <param name="imageData">写入数据位置</param>
        /// <returns></returns>
        public bool GetFileData(BaseMovieData.RecType type, string id, string dstFilePath, ref byte[] imageData)
        {
            bool ret = false;

            // If get file failed, return ConnectingFailed state
            cameraCommunicationResult = CameraCommunicationResult.ConnectingFailed;

            try
            {
                if (type == BaseMovieData.RecType.STRM)
                {
                    // The && short-circuits. If writing the file fails, the buffer is not fetched,
                    // and imageData keeps whatever the caller passed in.
                    ret = Exmem.GetFile(id, dstFilePath) && Exmem.GetFile(id, ref imageData);
                }
                else
                {
                    // Get movie data from camera
                    ret = exFileData.GetFile(id, dstFilePath, ref imageData);
                    if (!ret)
                    {
                        cameraCommunicationResult = exFileData.cameraCommunicationResult;
                    }
                }

                // If imageData is null, return false
                if (imageData == null || imageData.Length == 0)
                {
                    return false;
                }
            }
            catch (Exception e)
            {
                // System exception
                throw e;
            }

            return ret;
        }

        /// <summary>
        /// 删除
        /// </summary> 
        public bool DeleteMovie(BaseMovieData.RecType type, DateTime startDate, DateTime endDate)
        {
            bool ret = false;

            try
            {
                // STRM deletes pass the date range to Exmem and use its result.
                if (type == BaseMovieData.RecType.STRM)
                {
                    ret = Exmem.DeleteImage(startDate, endDate);
                }
                else
                {
                    // Delete movie of other types in this range
                    exFileDelete.Delete(typeMapping[type], startDate, endDate);
                    ret = true;
                }
            }
            catch (Exception e)
            {
                // System exception
                throw e;
            }

            return ret;
        }

        /// <summary>
        /// GetGMTOffset
        /// </summary>
        /// <returns>GMT offset in minutes</returns>
        public double GetGMTOffset()
        {
            double gmt = 0;

            try
            {
                // Parsed with the current culture. A reply of "540" gives 540.0, while null or
                // non-numeric text throws and is rethrown.
                gmt = double.Parse(Admin.GetGMTOffset());
            }
            catch (Exception e)
            {
                // System exception
                throw e;
            }

            return gmt;
        }

        public Selnevel.RecordedVideoUtility.UI.SDCardMessageBox.MessageCode CheckSdStatus()
        {
            UI.SDCardMessageBox.MessageCode ret = UI.SDCardMessageBox.MessageCode.None;

            try
            {
                // Refreshes the shared card status first, so the checks below read the current
                // state rather than a cached one.
                RiUtilityGlobal.Instance.CardStatus.GetResponse();
            }
            catch (Exception e)
            {
                throw e;
            }

            // Media check
            if (RiUtilityGlobal.Instance.CardStatus.MountStatus !=
                Network.HttpCardCtrl.SdMountStatus.Mounted)
            {
                return UI.SDCardMessageBox.MessageCode.Warning_NoSd;
            }

            // Reconstructing check
            if (RiUtilityGlobal.Instance.CardStatus.ActionStatus ==
                Network.HttpCardCtrl.SdActionStatus.Reconstructing)
            {
                return UI.SDCardMessageBox.MessageCode.Warning_CameraAction;
            }

            if (!RiUtilityGlobal.Instance.CardStatus.IsManagedInfoNormal)
            {
                return UI.SDCardMessageBox.MessageCode.Warning_SdManagedInfoUnusual;
            }

            return ret;
        }
    }
}
