/*
 * Contract for work run through a BackgroundWorker that also exposes an SDCardMessageBox message
 * code.
 */
using System.ComponentModel;
using Selnevel.RecordedVideoUtility.UI;

namespace Selnevel.RecordedVideoUtility.Logic
{
    internal interface IBackground
    {
        SDCardMessageBox.MessageCode GetErrorMsgCode();

        bool Dowork(BackgroundWorker worker);
    }
}
