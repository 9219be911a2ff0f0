/*
 * Builds a tour from two strings: a tour number and a comma-separated schedule whose entries each
 * hold a preset number, a move speed and a pause time separated by colons. Each entry becomes a
 * PresetFixTourMember, whose setters adjust or flag the values they receive.
 */
using System;
using System.Windows.Controls;

namespace Selnevel.AdminTool.PresetFix
{
    /// <summary>
    /// The PresetFix information of tour. 
    /// </summary>
    public class PresetFixTourInfo
    {
        public int PresetTour { get; set; }
        public PresetFixTourMember[] TourSchedule { get; set; }
        /// <summary>
        /// Input that is null or not exactly two strings yields an object with PresetTour 0 and a
        /// null TourSchedule. Non-numeric fields throw from the Parse calls instead of being
        /// skipped.
        /// </summary>
        public static PresetFixTourInfo Parse(string[] informations)
        {
            PresetFixTourInfo tourInfo = new PresetFixTourInfo();
            if (informations != null && informations.Length == 2)
            {
                if (!string.IsNullOrEmpty(informations[0]))
                {
                    tourInfo.PresetTour = int.Parse(informations[0]);
                }
                if (!string.IsNullOrEmpty(informations[1]))
                {
                    // RemoveEmptyEntries drops blank entries, so "1:2:3,,4:5:6" gives two members,
                    // while a string of only commas leaves TourSchedule null.
                    string[] tourScheduleArray = informations[1].Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                    if (null != tourScheduleArray && 0 < tourScheduleArray.Length)
                    {
                        PresetFixTourMember[] tmpSchedules = new PresetFixTourMember[tourScheduleArray.Length];
                        for (int i = 0; i < tourScheduleArray.Length; i++)
                        {
                            tmpSchedules[i] = new PresetFixTourMember();
                            string[] schedules = tourScheduleArray[i].Split(':');
                            // An entry without exactly three colon-separated parts keeps the
                            // constructor defaults, such as PresetNumber -1.
                            if (null != schedules && 3 == schedules.Length)
                            {
                                tmpSchedules[i].PresetNumber = int.Parse(schedules[0]);
                                // byte.Parse throws for a speed above 255.
                                tmpSchedules[i].MoveSpeed = byte.Parse(schedules[1]);
                                tmpSchedules[i].PauseTime = int.Parse(schedules[2]);
                            }
                        }
                        tourInfo.TourSchedule = tmpSchedules;
                    }
                }
            }
            return tourInfo;
        }
    }
}
