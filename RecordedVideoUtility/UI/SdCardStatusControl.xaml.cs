/*
 * Shows the SD card's state in a set of labels and lets the user close the panel. Initialize
 * resets every value label to "-", calls GetResponse on the shared CardStatus object and then
 * fills the labels from its properties. Capacity and the writable flags are filled only when the
 * card is mounted. The value properties can only be written and go straight into the label
 * contents. The close button hides the control and raises SDCardStatusClosedEvent so that its
 * owner can react.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Selnevel.RecordedVideoUtility.UI;
using Selnevel.RecordedVideoUtility.Logic.Util;
using Selnevel.RecordedVideoUtility.Logic;

namespace Selnevel.RecordedVideoUtility.UI
{
    public partial class SdCardStatusCtrl : UserControl
    {
        /// <summary>
        /// Takes no arguments, and handlers learn only that the panel was closed.
        /// </summary>
        public delegate void SDCardStatusClosed();		// 閉じるボタンクリックイベント
        public event SDCardStatusClosed SDCardStatusClosedEvent;

        public SdCardStatusCtrl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Write-only: each value property sets its label's Content and cannot be read back.
        /// </summary>
        public string SdMountValue
        {
            set { Control_Label_MountValue.Content = value; }
        }

        public string SdCapacityValue
        {
            set { Control_Label_CapacityValue.Content = value; }
        }

        public string SdEventWritableValue
        {
            set { Control_Label_SDEventEnableValue.Content = value; }
        }

        public string SdManualWritableValue
        {
            set { Control_Label_SDManualEnableValue.Content = value; }
        }

        public string SdRecStreamWritableValue
        {
            set { Control_Label_SDRecStreamEnableValue.Content = value; }
        }

        public string SdTimerWritableValue
        {
            set { Control_Label_SDTimerEnableValue.Content = value; }
        }

        public string SdUploadWritableValue
        {
            set { Control_Label_SDUplaodEnableValue.Content = value; }
        }

        /// <summary>
        /// Returns the Width set on the main grid, which is NaN in WPF when no explicit width is
        /// set.
        /// </summary>
        public double GetWidth()
        {
            return Control_Grid_Main.Width;
        }

        public double GetHeight()
        {
            return Control_Grid_Main.Height;
        }


        /// <summary>
        /// Can be called again to refresh the panel, because every label is reset before the card
        /// is read.
        /// </summary>
        public bool Initialize()
        {
            // The "-" stays visible for any value that the card state below does not fill.
            Control_Label_MountValue.Content = "-";
            Control_Label_CapacityValue.Content = "-";
            Control_Label_SDEventEnableValue.Content = "-";
            Control_Label_SDManualEnableValue.Content = "-";
            Control_Label_SDRecStreamEnableValue.Content = "-";
            Control_Label_SDTimerEnableValue.Content = "-";
            Control_Label_SDUplaodEnableValue.Content = "-";

            try
            {
                // Called first so that the MountStatus, capacity and flag properties read below
                // come from this call.
                RiUtilityGlobal.Instance.CardStatus.GetResponse();

                // A mount status not covered by these cases leaves the mount label at "-".
                switch (RiUtilityGlobal.Instance.CardStatus.MountStatus)
                {
                    case Logic.Network.HttpCardCtrl.SdMountStatus.Mounted:
                        SdMountValue = UtilFunction.GetResourceString("Other_SDMounted");
                         break;

                    case Logic.Network.HttpCardCtrl.SdMountStatus.NotMount:
                        SdMountValue = UtilFunction.GetResourceString("Other_SDNotMounted");
                        break;

                    case Logic.Network.HttpCardCtrl.SdMountStatus.NotInsertSd:
                        SdMountValue = UtilFunction.GetResourceString("Other_SDNoInsert");
                     break;
                }

                //***
                //*** SDカードがマウントされていたら以下の処理を実施
                //***
                if (RiUtilityGlobal.Instance.CardStatus.MountStatus == Logic.Network.HttpCardCtrl.SdMountStatus.Mounted )
                {
                    // Fills the resource format string with the used capacity as {0} and the total
                    // capacity as {1}.
                    SdCapacityValue = String.Format(UtilFunction.GetResourceString("Format_ValueCapacity")
                                             ,RiUtilityGlobal.Instance.CardStatus.UsedSdCapacity.ToString()
                                             ,RiUtilityGlobal.Instance.CardStatus.SdCapacity.ToString());

                    // Each flag shows the shared enabled or disabled resource text.
                    SdEventWritableValue = RiUtilityGlobal.Instance.CardStatus.IsEventWritable ? UtilFunction.GetResourceString("Other_SDSaveEnable") : UtilFunction.GetResourceString("Other_SDSaveDisable");
                    SdManualWritableValue = RiUtilityGlobal.Instance.CardStatus.IsManualWritable ? UtilFunction.GetResourceString("Other_SDSaveEnable") : UtilFunction.GetResourceString("Other_SDSaveDisable");
                    SdRecStreamWritableValue = RiUtilityGlobal.Instance.CardStatus.IsRecStreamWritable ? UtilFunction.GetResourceString("Other_SDSaveEnable") : UtilFunction.GetResourceString("Other_SDSaveDisable");
                    SdTimerWritableValue = RiUtilityGlobal.Instance.CardStatus.IsTimerWritable ? UtilFunction.GetResourceString("Other_SDSaveEnable") : UtilFunction.GetResourceString("Other_SDSaveDisable");
                    SdUploadWritableValue = RiUtilityGlobal.Instance.CardStatus.IsUploadWritable ? UtilFunction.GetResourceString("Other_SDSaveEnable") : UtilFunction.GetResourceString("Other_SDSaveDisable");
                }
            }catch(Exception ex){
                // Any failure goes back to the caller, so the method never returns false.
                throw ex;
            }

            return true;
        }

        /// <summary>
        /// 閉じるボタンが押下された際に呼ばれます。
        /// このプロシージャからCloseSDCardStatusイベントを発行し呼び出し元に閉じる処理をさせます。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Cancel_Clicked(object sender, RoutedEventArgs e)
        {
            // The control is only hidden, not removed, so it can be shown again and refreshed with
            // Initialize.
            this.Visibility = Visibility.Hidden;
            // The check avoids a NullReferenceException when no handler has been added.
            if (SDCardStatusClosedEvent != null)
            {
                SDCardStatusClosedEvent();
            }
        }

    }
}
