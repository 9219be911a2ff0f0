/*
 * Shows download progress in a progress bar that is reset to zero each time it becomes visible,
 * and passes a click on its cancel button to subscribers through DownloadCancelledEvent.
 */
using System.Windows.Controls;

namespace Selnevel.AdminTool.Log
{
    public partial class DownloadProcess : UserControl
    {
        public delegate void DownloadCancelledEventHandler();

        public event DownloadCancelledEventHandler DownloadCancelledEvent;

        public DownloadProcess()
        {
            InitializeComponent();
        }
        /// <summary>
        /// The value is added to the current bar value, so callers pass an increment, not an
        /// absolute percentage.
        /// </summary>
        public void ProgressChanged(int percent)
        {
            Control_ProgressBar_DownloadProgress.Value += percent;
        }
        private void Visible_Changed(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            if (Control_ProgressBar_DownloadProgress.Visibility == System.Windows.Visibility.Visible)
            {
                Control_ProgressBar_DownloadProgress.Value = 0;
            }
        }

        private void BT_DLCancel_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (DownloadCancelledEvent != null)
            {
                DownloadCancelledEvent();
            }
        }
    }
}
