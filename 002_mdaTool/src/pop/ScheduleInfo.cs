/*
 * Holds one schedule task's settings and its target devices. The parameterless constructor only
 * creates an empty device list and leaves everything else at default values. The list constructor
 * fills in defaults for a new task, with Frequency set to "New" as a marker that ScheduleDialog
 * turns into "Once".
 */
using System;
using System.Collections.Generic;

namespace mdaTool.pop
{
    public class ScheduleInfo
    {
        public List<MainWindow.DeviceInformation> DeviceList { get; set; }
        /// <summary>
        /// Name of the single device when the list has exactly one; "Multiple" for any other count,
        /// including zero.
        /// </summary>
        public string Target
        {
            get
            {
                if (DeviceList.Count != 1)
                {
                    return "Multiple";
                }
                else
                {
                    return DeviceList[0].Name;
                }
            }
        }
        public bool IsPowerOnChecked { get; set; }
        public bool IsPowerOffChecked { get; set; }
        public DateTime PowerOnTime { get; set; }
        public DateTime PowerOffTime { get; set; }
        public string Frequency { get; set; }
        public int WeekNum { get; set; }
        public bool IsSundayChecked { get; set; }
        public bool IsMondayChecked { get; set; }
        public bool IsTuesdayChecked { get; set; }
        public bool IsWednesdayChecked { get; set; }
        public bool IsThursdayChecked { get; set; }
        public bool IsFridayChecked { get; set; }
        public bool IsSaturdayChecked { get; set; }
        public DateTime StartDate { get; set; }

        /// <summary>
        /// Frequency stays null, WeekNum 0 and every date DateTime.MinValue here.
        /// </summary>
        public ScheduleInfo()
        {
            DeviceList = new List<MainWindow.DeviceInformation>();
        }

        /// <summary>
        /// Keeps the given list itself, not a copy, so later changes to it are shared with the
        /// caller.
        /// </summary>
        public ScheduleInfo(List<MainWindow.DeviceInformation> deviceList)
        {
            DeviceList = deviceList;

            IsPowerOnChecked = true;
            IsPowerOffChecked = false;
            // Power on starts checked, and both times start at the current moment.
            PowerOnTime = DateTime.Now;
            PowerOffTime = DateTime.Now;
            Frequency = "New";
            WeekNum = 1;
            IsSundayChecked = false;
            IsMondayChecked = false;
            IsTuesdayChecked = false;
            IsWednesdayChecked = false;
            IsThursdayChecked = false;
            IsFridayChecked = false;
            IsSaturdayChecked = false;
            StartDate = DateTime.Now;
            // Pre-checks today's weekday, for example a task made on a Wednesday starts with only
            // IsWednesdayChecked set. DateTime.Now is read again here, so just around midnight
            // this day can differ from StartDate.
            switch (DateTime.Now.DayOfWeek)
            {
                case DayOfWeek.Sunday:
                    IsSundayChecked = true;
                    break;
                case DayOfWeek.Monday:
                    IsMondayChecked = true;
                    break;
                case DayOfWeek.Tuesday:
                    IsTuesdayChecked = true;
                    break;
                case DayOfWeek.Wednesday:
                    IsWednesdayChecked = true;
                    break;
                case DayOfWeek.Thursday:
                    IsThursdayChecked = true;
                    break;
                case DayOfWeek.Friday:
                    IsFridayChecked = true;
                    break;
                case DayOfWeek.Saturday:
                    IsSaturdayChecked = true;
                    break;
            }
        }

    }
}
