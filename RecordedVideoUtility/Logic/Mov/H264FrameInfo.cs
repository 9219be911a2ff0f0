/*
 * Describes one timeline segment, either a recorded file's frames or a synthetic gap; per-frame
 * durations in milliseconds are appended in order with AddDuration and summed by GetOffsetTime.
 */
using System.Collections.Generic;

namespace Selnevel.RecordedVideoUtility.Logic.Mov
{
    class H264FrameInfo
    {
        private List<double> frameDurationList = new List<double>();
        public int FrameCount { get; set; }
        public System.DateTime StartTime { get; set; }
        public System.DateTime EndTime { get; set; }
        public int MovFileIndex { get; set; }
        public bool IsFreeTime { get; set; }

        public void AddDuration(double duration)
        {
            frameDurationList.Add(duration);
        }

        public List<double> GetFrameDurationList()
        {
            return frameDurationList;
        }

        public double GetOffsetTime(int index)
        {
            double time = 0;
            // An index at or past the list end yields 0; e.g. durations 33, 33, 34 give 66 for
            // index 2 and 0 for index 3.
            if ( index >= frameDurationList.Count)
            {
                return time;
            }
            for (int i = 0; i < index; i ++)
            {
                time += frameDurationList[i];
            }
            return time;
        }
    }
}
