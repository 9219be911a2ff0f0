/*
 * Polls every 300 ms for a process window whose title matches one of two begin/end text pairs, and
 * resizes the first match. The search parameters come from Tag as a six-element array. Polling
 * stops on a match or after about ten minutes. Init stops the timer and resets the elapsed total
 * before a new search.
 */
using System;
using System.Diagnostics;
using System.Windows.Threading;
using Selnevel.Common.Tools;

namespace Selnevel.AdminTool.AdminCommon
{
    public class WindowSearchTimer : DispatcherTimer
    {
        /// <summary>
        /// This holds the elapsed search time in minutes, not milliseconds.
        /// </summary>
        Double totalTimeSpan = 0;

        public WindowSearchTimer()
        {
            this.Interval = TimeSpan.FromMilliseconds(300);
            this.Tick += new EventHandler(WindowSearchTimer_Tick);
        }


        public void Init()
        {
            if (this.IsEnabled)
            {
                this.Stop();
            }

            this.totalTimeSpan = 0;
        }

        private void WindowSearchTimer_Tick(object sender, EventArgs e)
        {
            // Stopping first keeps ticks from piling up during the process scan; the timer
            // restarts only when another retry is due.
            this.Stop();
            Object[] timerParams = (Object[])this.Tag;
            // Tag holds the two title pairs, then two values parsed as integers for SetWindowSize;
            // non-numeric values make Int32.Parse throw.
            if (timerParams != null && timerParams.Length == 6)
            {
                Boolean ret = false;
                String titleBegin1 = timerParams[0].ToString();
                String titleEnd1 = timerParams[1].ToString();
                String titleBegin2 = timerParams[2].ToString();
                String titleEnd2 = timerParams[3].ToString();
                Int32 x = Int32.Parse(timerParams[4].ToString());
                Int32 y = Int32.Parse(timerParams[5].ToString());


                Process[] ps = Process.GetProcesses();
                foreach (Process p in ps)
                {
                    if ((p.MainWindowTitle.Contains(titleBegin1) && p.MainWindowTitle.Contains(titleEnd1))
                        || (p.MainWindowTitle.Contains(titleBegin2) && p.MainWindowTitle.Contains(titleEnd2))
                        && p.MainWindowHandle != IntPtr.Zero)
                    {
                        WindowLayout.SetWindowSize(p.MainWindowHandle, x, y);
                        ret = true;
                        break;
                    }
                }

                if (!ret)
                {
                    // Each retry adds 0.005 minutes (300 ms), so about 2000 retries pass before
                    // the total exceeds 10 and polling ends silently.
                    if (this.totalTimeSpan <= 10)
                    {
                        this.totalTimeSpan = this.totalTimeSpan + this.Interval.TotalMinutes;
                        this.Start();
                    }
                }
                else
                {
                    this.totalTimeSpan = 0;
                }
            }
        }
    }
}
