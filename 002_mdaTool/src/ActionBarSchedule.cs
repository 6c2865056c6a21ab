/*
 * A WPF panel that lists scheduled power-on and power-off tasks for devices and saves them in the
 * application's user settings. ReLoadSetting turns each saved ScheduleSetting into a Schedule,
 * works out its next on and off times with CountScheduleNextTime, and fills its display text with
 * SetScheduleBindingProperty. Every user change (add, edit, delete, enable, check, rename) updates
 * ScheduleList and then rewrites the whole saved list through UpdateScheduleSettings. Each
 * Schedule runs its own one-second DispatcherTimer that sends commands to its devices when the
 * current minute matches a pending time. Because those timers keep running after a Schedule leaves
 * the list, they are stopped before schedules are dropped.
 */
using mdaTool.actionbar;
using mdaTool.pop;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Management;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using static mdaTool.Util;
using Control = System.Windows.Controls.Control;
using DataGrid = System.Windows.Controls.DataGrid;
using KeyEventArgs = System.Windows.Input.KeyEventArgs;
using MessageBox = System.Windows.MessageBox;
namespace mdaTool
{
    namespace actionbar
    {
        public partial class ActionBarSchedule : UserControl, INotifyPropertyChanged
        {
            public event PropertyChangedEventHandler PropertyChanged;
            private void OnPropertyChanged(string propName)
            {
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(propName));
                }
            }
            #region Size
            /// <summary>
            /// Widths for the two layouts. SetBigPage and SetSmallPage copy them onto the title
            /// border, middle grid, data grid border and columns.
            /// </summary>
            const int BIGPAGE_WIDTH = 630;
            const int BIGPAGE_TIME_WIDTH = 180;
            const int BIGPAGE_TARGET_WIDTH = 130;
            const int BIGPAGE_ACTION_WIDTH = 150;
            const int SMALLPAGE_WIDTH = 320;
            const int SMALLPAGE_TITLE_WIDTH = 310;
            const int SMALLPAGE_TIME_WIDTH = 95;
            const int SMALLPAGE_TARGET_WIDTH = 70;
            const int SMALLPAGE_ACTION_WIDTH = 154;
            #endregion 


            /// <summary>
            /// Tracks the layout now shown. It starts true, so a first SetBigPage call does nothing
            /// and a first SetSmallPage call does switch the layout.
            /// </summary>
            private bool _isBig = true;

            /// <summary>
            /// The bound row source. Each Schedule in it owns a running timer, so removing an item
            /// without calling StopTimer leaves that timer firing.
            /// </summary>
            public ObservableCollection<Schedule> ScheduleList { get; set; } = new ObservableCollection<Schedule>();
            public List<string> HashIdList { get; set; } = new List<string>();
            public ActionBarSchedule()
            {
                InitializeComponent();
                // Bindings in the control's markup resolve against this instance, so ScheduleList
                // and the rest are read straight from the control.
                DataContext = this;

                // init is true here, so the label counts every checked schedule, whichever devices
                // are selected.
                ReLoadSetting(true);
            }

            /// <summary>
            /// Rebuilds ScheduleList from saved settings. Existing timers are stopped first, so
            /// schedules cleared from the list do not keep sending commands. With no saved Schedule
            /// object the list is left empty.
            /// </summary>
            public void ReLoadSetting(bool init = false)
            {
                foreach (Schedule schedule in ScheduleList)
                {
                    schedule.StopTimer();
                }

                ScheduleList.Clear();
                var settings = mdaTool.Properties.Settings.Default;
                if (settings.Schedule != null)
                {
                    // Aggregate is used as a loop: the seed is ScheduleList itself, each setting
                    // is added to it, and the same collection is handed on.
                    settings.Schedule.SettingList.Aggregate(ScheduleList, (scheduleList, setting) =>
                    {
                        // The Schedule constructor has already started its timer, but ticks run on
                        // the dispatcher only after this code yields, so Info is set before the
                        // first tick reads it.
                        Schedule schedule = new Schedule
                        {
                            IsEnabled = setting.isEnabled,
                            IsChecked = setting.isChecked,
                            ScheduleHashId = setting.ScheduleHashId,
                            Info = setting.Info
                        };
                        Log(string.Format("ReLoadSetting ScheduleHashId={0} checked={1} enable={2}", schedule.ScheduleHashId, schedule.IsChecked, schedule.IsEnabled));
                        // Must run before SetScheduleBindingProperty and after Info is set. If
                        // both times are already past, IsExpired flips and clears IsChecked and
                        // IsEnabled, overriding the saved values just assigned.
                        schedule.CountScheduleNextTime();
                        SetScheduleBindingProperty(schedule);
                        scheduleList.Add(schedule);
                        return scheduleList;
                    });
                }
                //set LabelScheduleTasks
                Label_ScheduleTasks.Content = GetScheduleNum(init);
            }

            /// <summary>
            /// Switches to the wide layout, with the Enable and Edit/Delete columns shown and the
            /// per-row options hidden. Calling it while already wide changes nothing.
            /// </summary>
            public void SetBigPage()
            {
                if (!_isBig)
                {
                    BorderTitle.Width = BIGPAGE_WIDTH;
                    GridMiddle.Width = BIGPAGE_WIDTH;
                    BorderDatagrid.Width = BIGPAGE_WIDTH;
                    ColumnEnable.Visibility = Visibility.Visible;
                    ColumnTime.Width = BIGPAGE_TIME_WIDTH;
                    ColumnTarget.Width = BIGPAGE_TARGET_WIDTH;
                    ColumnAction.Width = BIGPAGE_ACTION_WIDTH;
                    ColumnEditDel.Visibility = Visibility.Visible;
                    ColumnTime.Header = "Date/Time";
                    // Per-row options are only needed in the narrow layout, where the edit and
                    // delete columns are collapsed.
                    foreach (var schedule in ScheduleList)
                    {
                        schedule.OptionsVisibility = Visibility.Collapsed;
                    }
                    _isBig = true;
                }

            }
            /// <summary>
            /// Switches to the narrow layout: it hides the Enable and Edit/Delete columns, shortens
            /// the time header and shows each row's options instead. Calling it while already
            /// narrow changes nothing.
            /// </summary>
            public void SetSmallPage()
            {
                if (_isBig)
                {
                    BorderTitle.Width = SMALLPAGE_TITLE_WIDTH;
                    GridMiddle.Width = SMALLPAGE_WIDTH;
                    BorderDatagrid.Width = SMALLPAGE_WIDTH;
                    ColumnEnable.Visibility = Visibility.Collapsed;
                    ColumnTime.Width = SMALLPAGE_TIME_WIDTH;
                    ColumnTarget.Width = SMALLPAGE_TARGET_WIDTH;
                    ColumnAction.Width = SMALLPAGE_ACTION_WIDTH;
                    ColumnEditDel.Visibility = Visibility.Collapsed;
                    ColumnTime.Header = "Time";
                    foreach (var schedule in ScheduleList)
                    {
                        schedule.OptionsVisibility = Visibility.Visible;
                    }
                    _isBig = false;
                }
            }
            /// <summary>
            /// 讓schedule的height參數和有無選中的device有關
            /// </summary>
            public void UpdateScheduleBySelectedDevice()
            {
                // A row gets height 30 if any selected device shares an IP with one of the
                // schedule's devices, and height 0 otherwise, which hides it. With no selected
                // devices every row is hidden.
                foreach (var schedule in ScheduleList)
                {
                    List<string> ipList = new List<string>();
                    foreach (var device in schedule.Info.DeviceList)
                    {
                        ipList.Add(device.IP);
                    }
                    schedule.Height = 30;
                    bool existDeviceInfo = false;
                    foreach (var device in Util.MainWindow.SelectedDeviceList)
                    {
                        existDeviceInfo |= ipList.Contains(device.IP);
                    }
                    if (!existDeviceInfo)
                    {
                        schedule.Height = 0;
                    }
                }
            }
            /// <summary>
            /// Renames at most one device per schedule (the first whose Name matches), refreshes
            /// the shown Target from Info.Target, then saves all schedules, even when nothing
            /// matched.
            /// </summary>
            public void RenameScheduleDevice(string oldName, string newName)
            {
                foreach (var schedule in ScheduleList)
                {
                    foreach (MainWindow.DeviceInformation device in schedule.Info.DeviceList)
                    {
                        if (device.Name == oldName)
                        {
                            device.Name = newName;
                            schedule.Target = schedule.Info.Target;
                            break;
                        }
                    }
                }
                UpdateScheduleSettings();
            }
            /// <summary>
            /// Rebuilds the full saved list from ScheduleList on every call, so the stored order
            /// and content always mirror the list. It creates the settings holder if it is missing
            /// and saves right away.
            /// </summary>
            public void UpdateScheduleSettings()
            {
                List<ScheduleSetting> list = new List<ScheduleSetting>();
                foreach (var schedule in ScheduleList)
                {
                    ScheduleSetting setting = new ScheduleSetting
                    {
                        isEnabled = schedule.IsEnabled,
                        isChecked = schedule.IsChecked,
                        Info = schedule.Info,
                        ScheduleHashId = schedule.ScheduleHashId
                    };
                    Log(string.Format("UpdateScheduleSettings checked={0} enable={1}", setting.isChecked, setting.isEnabled));
                    list.Add(setting);
                }

                var s = mdaTool.Properties.Settings.Default;
                if (s.Schedule == null)
                {
                    s.Schedule = new ScheduleSettings();
                }
                s.Schedule.SettingList = list;
                mdaTool.Properties.Settings.Default.Save();
            }
            /// <summary>
            /// Clears only the saved copy. ScheduleList and its running timers are left as they
            /// are.
            /// </summary>
            public void CleanScheduleSettings()
            {
                mdaTool.Properties.Settings.Default.Schedule = null;
                mdaTool.Properties.Settings.Default.Save();
            }
            /// <summary>
            /// A new schedule starts from the currently selected devices. The dialog fills in the
            /// rest, and nothing is added if it is cancelled.
            /// </summary>
            private void Button_AddSchedule_Click(object sender, RoutedEventArgs e)
            {
                ScheduleInfo info = new ScheduleInfo(Util.MainWindow.SelectedDeviceList);
                ScheduleDialog dlg = new ScheduleDialog(info);
                if (dlg.ShowDialog() == true)
                {
                    Log($"add schedule PowerOn is {info?.PowerOnTime} & PowerOff is{info?.PowerOffTime} & StartDate is{info.StartDate}");

                    Schedule schedule = new Schedule()
                    {
                        Info = info,
                        IsEnabled = true,
                        IsChecked = true,
                        OptionsVisibility = _isBig ? Visibility.Collapsed : Visibility.Visible
                    };
                    // Builds an 8-character ID, each character drawn from a 62-character
                    // alphanumeric set, with the generator seeded from a new GUID's hash.
                    Random rand = new Random(Guid.NewGuid().GetHashCode());
                    var randomStr = Enumerable.Range(1, 8)
                        .Select(_ => "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz"[rand.Next("0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz".Length)])
                   .Aggregate(new StringBuilder(), (l, r) => l.Append(r)).ToString();
                    schedule.ScheduleHashId = randomStr;
                    // Same order as in ReLoadSetting: times first, then display text. After that
                    // the row is added, counted and saved.
                    schedule.CountScheduleNextTime();
                    SetScheduleBindingProperty(schedule);
                    ScheduleList.Add(schedule);
                    Label_ScheduleTasks.Content = GetScheduleNum();
                    UpdateScheduleSettings();
                }
            }
            /// <summary>
            /// The dialog gets the schedule's own Info. Nothing is copied back after OK; times and
            /// row text are recomputed from schedule.Info and then saved.
            /// </summary>
            private void EditCommandExecute(Schedule schedule)
            {
                ScheduleDialog dlg = new ScheduleDialog(schedule.Info);
                if (dlg.ShowDialog() == true)
                {
                    schedule.CountScheduleNextTime();
                    SetScheduleBindingProperty(schedule);
                    Label_ScheduleTasks.Content = GetScheduleNum();
                    UpdateScheduleSettings();
                }
            }
            private void DeleteCommandExecute(Schedule schedule)
            {
                string text = CultureHelper.Translate("Following_scheduled_task_will_be_deleted") + ".\n\n" + schedule.DateSlashTime + ", " + schedule.Target + ", " + schedule.Action + "\n\n" + CultureHelper.Translate("Please_confirm_the_operation") + ".";
                Dialog dlg = new Dialog(CultureHelper.Translate("Delete_Scheduled_Task"), text, CultureHelper.Translate("BtnDelete"), CultureHelper.Translate("BtnCancel"), false);
                // IsChecked is cleared and the timer stopped before removal, so no tick can send
                // commands for a deleted task.
                if (dlg.ShowDialog() == true)
                {
                    schedule.IsChecked = false;
                    schedule.StopTimer();
                    ScheduleList.Remove(schedule);
                    Label_ScheduleTasks.Content = GetScheduleNum();
                    UpdateScheduleSettings();
                }
            }
            /// <summary>
            /// Fills the row's display fields from Info. The time shown is the power-off time only
            /// when power-off alone is checked; otherwise it is the power-on time.
            /// </summary>
            private void SetScheduleBindingProperty(Schedule schedule)
            {
                ScheduleInfo info = schedule.Info;

                //Date/Time
                if (info.IsPowerOnChecked == false && info.IsPowerOffChecked == true)
                {
                    schedule.DateSlashTime = info.PowerOffTime.ToString("HH:mm");
                }
                else
                {
                    schedule.DateSlashTime = info.PowerOnTime.ToString("HH:mm");
                }
                // An unrecognised Frequency leaves just the time, for example "08:30".
                if (info.Frequency == "Once")
                {
                    schedule.DateSlashTime += " " + info.StartDate.ToString("yyyy/MM/dd");
                }
                else if (info.Frequency == "Daily")
                {
                    schedule.DateSlashTime += ", Everyday";
                }
                else if (info.Frequency == "Weekly")
                {
                    schedule.DateSlashTime += ", Every week";
                }
                else if (info.Frequency == "Monthly")
                {
                    schedule.DateSlashTime += ", Every month";
                }
                else if (info.Frequency == "Custom")
                {
                    // For example WeekNum 2 with Monday and Wednesday checked gives ", Every 2
                    // Mon/Wed/", and the trailing slash is then cut off.
                    schedule.DateSlashTime += ", Every " + info.WeekNum.ToString() + " ";
                    if (info.IsSundayChecked)
                    {
                        schedule.DateSlashTime += "Sun/";
                    }
                    if (info.IsMondayChecked)
                    {
                        schedule.DateSlashTime += "Mon/";
                    }
                    if (info.IsTuesdayChecked)
                    {
                        schedule.DateSlashTime += "Tue/";
                    }
                    if (info.IsWednesdayChecked)
                    {
                        schedule.DateSlashTime += "Wed/";
                    }
                    if (info.IsThursdayChecked)
                    {
                        schedule.DateSlashTime += "Thu/";
                    }
                    if (info.IsFridayChecked)
                    {
                        schedule.DateSlashTime += "Fri/";
                    }
                    if (info.IsSaturdayChecked)
                    {
                        schedule.DateSlashTime += "Sat/";
                    }

                    // Drops the last character, which is the final slash when at least one day is
                    // checked.
                    schedule.DateSlashTime = schedule.DateSlashTime.Remove(schedule.DateSlashTime.Length - 1, 1);
                }

                //Target
                schedule.Target = info.Target;
                // The target-list button is only shown when the schedule covers more than one
                // device.
                schedule.TargetButtonVisibility = info.DeviceList.Count == 1 ? Visibility.Collapsed : Visibility.Visible;

                //Action
                if (info.IsPowerOnChecked == true && info.IsPowerOffChecked == true)
                {
                    schedule.Action = "Power On ; Off (" + info.PowerOffTime.ToString("HH:mm") + ")";
                }
                else if (info.IsPowerOnChecked == true)
                {
                    schedule.Action = "Power On";
                }
                else if (info.IsPowerOffChecked == true)
                {
                    schedule.Action = "Power Off";
                }

            }
            /// <summary>
            /// With init it counts checked schedules. Otherwise it counts, for each checked
            /// schedule, every selected device whose IP is in that schedule's device list, so a
            /// schedule covering two selected devices adds 2.
            /// </summary>
            public string GetScheduleNum(bool init = false)
            {
                int num = 0;
                if (init)
                {
                    foreach (var schedule in ScheduleList)
                    {
                        if (schedule.IsChecked == true) num++;
                    }
                }
                else
                {
                    foreach (var schedule in ScheduleList)
                    {
                        List<string> ipList = new List<string>();
                        foreach (var device in schedule.Info.DeviceList)
                        {
                            ipList.Add(device.IP);
                        }
                        foreach (var device in Util.MainWindow.SelectedDeviceList)
                        {
                            if (ipList.Contains(device.IP) && schedule.IsChecked == true) num++;
                        }
                    }
                }
                return "Scheduled Tasks (" + num.ToString() + ")";

            }
            /// <summary>
            /// The checkbox binding has already changed IsChecked by the time this runs, so the
            /// recount and save pick up the new value.
            /// </summary>
            private void CheckBox_Schedule_Click(object sender, RoutedEventArgs e)
            {
                Label_ScheduleTasks.Content = GetScheduleNum();
                UpdateScheduleSettings();
            }
            private void ButtonScheduleDeviceList_Click(object sender, RoutedEventArgs e)
            {
                DeviceListDialog dlg = new DeviceListDialog(Util.MainWindow.SelectedDeviceList);
                dlg.ShowDialog();
            }
            private void ButtonScheduleTargetDeviceList_Click(object sender, RoutedEventArgs e)
            {
                // The DataContext of a button in a row is that row's Schedule. The edit, delete
                // and menu handlers below depend on this too.
                Button button = (Button)sender;
                Schedule schedule = (Schedule)button.DataContext;
                DeviceListDialog dlg = new DeviceListDialog(schedule.Info.DeviceList);
                dlg.ShowDialog();
            }
            private void ButtonEdit_Click(object sender, RoutedEventArgs e)
            {
                Button button = (Button)sender;
                Schedule schedule = (Schedule)button.DataContext;
                EditCommandExecute(schedule);
            }
            private void ButtonDelete_Click(object sender, RoutedEventArgs e)
            {
                Button button = (Button)sender;
                Schedule schedule = (Schedule)button.DataContext;
                DeleteCommandExecute(schedule);
            }

            private void MenuItemEdit_Click(object sender, RoutedEventArgs e)
            {
                MenuItem menuItem = (MenuItem)sender;
                Schedule schedule = (Schedule)menuItem.DataContext;
                EditCommandExecute(schedule);
            }
            private void MenuItemDelete_Click(object sender, RoutedEventArgs e)
            {
                MenuItem menuItem = (MenuItem)sender;
                Schedule schedule = (Schedule)menuItem.DataContext;
                DeleteCommandExecute(schedule);
            }
            /// <summary>
            /// The choice depends on the menu header text: "Enable" checks and "Disable" unchecks.
            /// Any other header only recounts and saves.
            /// </summary>
            private void MenuItemEnable_Click(object sender, RoutedEventArgs e)
            {
                MenuItem menuItem = (MenuItem)sender;
                Schedule schedule = (Schedule)menuItem.DataContext;
                if (menuItem.Header.ToString() == "Enable")
                {
                    schedule.IsChecked = true;
                }
                else if (menuItem.Header.ToString() == "Disable")
                {
                    schedule.IsChecked = false;
                }
                Label_ScheduleTasks.Content = GetScheduleNum();
                UpdateScheduleSettings();
            }
            /// <summary>
            /// One scheduled task with its bound display state. It keeps the next pending on and
            /// off times and its own one-second timer. State is 1 when checked, 2 when unchecked,
            /// and 3 when unchecked and expired.
            /// </summary>
            public class Schedule : INotifyPropertyChanged
            {
                public ScheduleInfo Info { get; set; }
                public string ScheduleHashId { get; set; }
                /// <summary>
                /// Only stops the timer. The schedule can still be changed, and a later Start is
                /// not done here.
                /// </summary>
                public void StopTimer()
                {
                    if (_scheduleTimer != null)
                    {
                        _scheduleTimer.Stop();
                    }
                }
                public Schedule()
                {
                    // Ticks every second, while ScheduleTick compares at minute resolution, so a
                    // due minute is caught within its first second or so.
                    _scheduleTimer = new System.Windows.Threading.DispatcherTimer();
                    _scheduleTimer.Interval = new TimeSpan(0, 0, 1);
                    _scheduleTimer.Tick += ScheduleTick;
                    _scheduleTimer.Start();
                }
                /// <summary>
                /// Expired means neither action has a future time. The IsExpired setter acts only
                /// on a change, so calling this every second does not keep overriding the user's
                /// IsChecked.
                /// </summary>
                public void CountScheduleNextTime()
                {
                    CountPowerOnNextTime();
                    CountPowerOffNextTime();
                    IsExpired = _powerOnTime == DateTime.MaxValue && _powerOffTime == DateTime.MaxValue ? true : false;
                }
                private void CountPowerOnNextTime()
                {
                    _powerOnTime = DateTime.MaxValue;
                    // Without power-on checked, the on time stays DateTime.MaxValue and never
                    // fires, as for power-off.
                    if (!Info.IsPowerOnChecked) return;
                    // Seconds are forced to 0 so a computed time can equal the minute-truncated
                    // now in ScheduleTick.
                    DateTime start = new DateTime(Info.StartDate.Year, Info.StartDate.Month, Info.StartDate.Day, Info.PowerOnTime.Hour, Info.PowerOnTime.Minute, 0);

                    // Days is the whole number of days since the start, truncated toward zero. The
                    // branches below use it to jump near the current period.
                    var timeSpanDay = DateTime.Now.Subtract(start);
                    if (Info.Frequency == "Once" || Info.Frequency == "0")
                    {
                        _powerOnTime = start;
                        if (_powerOnTime < DateTime.Now)
                        {
                            _powerOnTime = DateTime.MaxValue;
                        }
                    }
                    else if (Info.Frequency == "Daily" || Info.Frequency == "1")
                    {
                        // Example: start at 08:00 and now 10 days 3 hours later, at 11:00.
                        // start+10 days is 08:00 today, which has passed, so the result is 08:00
                        // tomorrow.
                        _powerOnTime = start.AddDays(timeSpanDay.Days);
                        if (_powerOnTime < DateTime.Now)
                        {
                            _powerOnTime = _powerOnTime.AddDays(1);
                        }
                    }
                    else if (Info.Frequency == "Weekly" || Info.Frequency == "2")
                    {
                        // Rounds down to whole weeks. At 10 days, 10/7*7 = 7, so start+7 days. If
                        // that is already past, it moves on to start+14.
                        _powerOnTime = start.AddDays(timeSpanDay.Days / 7 * 7);
                        if (_powerOnTime < DateTime.Now)
                        {
                            _powerOnTime = _powerOnTime.AddDays(7);
                        }
                    }
                    else if (Info.Frequency == "Monthly" || Info.Frequency == "3")
                    {
                        // Months are estimated as 30 days. At 65 days, 65/30 = 2, so start plus 2
                        // calendar months, then one more month if that has passed.
                        _powerOnTime = start.AddMonths(timeSpanDay.Days / 30);
                        if (_powerOnTime < DateTime.Now)
                        {
                            _powerOnTime = _powerOnTime.AddMonths(1);
                        }

                    }
                    else if (Info.Frequency == "Custom" || Info.Frequency == "4")
                    {
                        // Custom picks the earliest upcoming checked weekday. If no day is
                        // checked, the result is DateTime.MaxValue.
                        _powerOnTime = CountCustomTime(start);
                    }
                }
                /// <summary>
                /// Same rules as CountPowerOnNextTime, applied to PowerOffTime.
                /// </summary>
                private void CountPowerOffNextTime()
                {
                    _powerOffTime = DateTime.MaxValue;
                    if (Info.IsPowerOffChecked)
                    {
                        DateTime start = new DateTime(Info.StartDate.Year, Info.StartDate.Month, Info.StartDate.Day, Info.PowerOffTime.Hour, Info.PowerOffTime.Minute, 0);

                        var timeSpanDay = DateTime.Now.Subtract(start);
                        if (Info.Frequency == "Once" || Info.Frequency == "0")
                        {
                            _powerOffTime = start;
                            if (_powerOffTime < DateTime.Now)
                            {
                                _powerOffTime = DateTime.MaxValue;
                            }
                        }
                        else if (Info.Frequency == "Daily" || Info.Frequency == "1")
                        {
                            _powerOffTime = start.AddDays(timeSpanDay.Days);
                            if (_powerOffTime < DateTime.Now)
                            {
                                _powerOffTime = _powerOffTime.AddDays(1);
                            }
                        }
                        else if (Info.Frequency == "Weekly" || Info.Frequency == "2")
                        {
                            _powerOffTime = start.AddDays(timeSpanDay.Days / 7 * 7);
                            if (_powerOffTime < DateTime.Now)
                            {
                                _powerOffTime = _powerOffTime.AddDays(7);
                            }
                        }
                        else if (Info.Frequency == "Monthly" || Info.Frequency == "3")
                        {
                            _powerOffTime = start.AddMonths(timeSpanDay.Days / 30);
                            if (_powerOffTime < DateTime.Now)
                            {
                                _powerOffTime = _powerOffTime.AddMonths(1);
                            }
                        }
                        else if (Info.Frequency == "Custom" || Info.Frequency == "4")
                        {
                            _powerOffTime = CountCustomTime(start);
                        }
                    }

                }
                /// <summary>
                /// Finds the next time for each checked weekday and returns the earliest. It
                /// returns DateTime.MaxValue when none is checked.
                /// </summary>
                private DateTime CountCustomTime(DateTime startTime)
                {
                    List<DateTime> customTimeList = new List<DateTime>();
                    if (Info.IsSundayChecked) customTimeList.Add(NextWeekDay(startTime, DayOfWeek.Sunday, Info.WeekNum));
                    if (Info.IsMondayChecked) customTimeList.Add(NextWeekDay(startTime, DayOfWeek.Monday, Info.WeekNum));
                    if (Info.IsTuesdayChecked) customTimeList.Add(NextWeekDay(startTime, DayOfWeek.Tuesday, Info.WeekNum));
                    if (Info.IsWednesdayChecked) customTimeList.Add(NextWeekDay(startTime, DayOfWeek.Wednesday, Info.WeekNum));
                    if (Info.IsThursdayChecked) customTimeList.Add(NextWeekDay(startTime, DayOfWeek.Thursday, Info.WeekNum));
                    if (Info.IsFridayChecked) customTimeList.Add(NextWeekDay(startTime, DayOfWeek.Friday, Info.WeekNum));
                    if (Info.IsSaturdayChecked) customTimeList.Add(NextWeekDay(startTime, DayOfWeek.Saturday, Info.WeekNum));

                    DateTime returnTime = DateTime.MaxValue;
                    foreach (var day in customTimeList)
                    {
                        if (day < returnTime)
                        {
                            returnTime = day;
                        }
                    }
                    return returnTime;
                }
                /// <summary>
                /// Example: from is a Wednesday (3) and end is Monday (1), so next = -2. With
                /// weekNum 1 that becomes 5, the following Monday. The loop then adds 7*weekNum
                /// days until the result is not before now.
                /// </summary>
                private DateTime NextWeekDay(DateTime from, DayOfWeek end, int weekNum)
                {
                    int next = (int)end - (int)from.DayOfWeek;
                    next = next >= 0 ? next : next + 7 * weekNum;
                    while (from.AddDays(next) < DateTime.Now)
                    {
                        next += (7 * weekNum);
                    }
                    return from.AddDays(next);
                }


                /// <summary>
                /// async void runs on the dispatcher. Devices are handled one after another, each
                /// command awaited before the next device. A new tick can begin while an earlier
                /// one is still awaiting.
                /// </summary>
                private async void ScheduleTick(object sender, EventArgs e)
                {
                    if (IsChecked)
                    {
                        // Now truncated to the minute, to match the second-free times built by
                        // CountPowerOnNextTime and CountPowerOffNextTime.
                        DateTime nowTime = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, DateTime.Now.Hour, DateTime.Now.Minute, 0);

                        if (_powerOnTime == nowTime)
                        {
                            // Cleared before the first await, so ticks later in this minute,
                            // while commands are still going out, do not send them again.
                            _powerOnTime = DateTime.MaxValue;
                            foreach (var device in this.Info.DeviceList)
                            {
                                // Device types "projector" and "wps" go down the projector path.
                                // The Brand value then picks between AyncSend and PJLink.
                                bool IsProjector = device.DeviceType == "projector" || device.DeviceType == "wps";
                                if (IsProjector)
                                {
                                    if (device.Brand == "ZallaRo")
                                    {
                                        Util.Log($"ZallaRo projector _powerOnTime is {nowTime}");
                                        await MdaCommand.Instance.AyncSend(device.Model, "Power", "On", device.IP, 8000);
                                    }
                                    else
                                    {
                                        // not zallaro projector
                                        Util.Log($"NonZallaRo projector _powerOnTime is {nowTime}");
                                        await MdaCommand.Instance.PJLinkSetPowerOn(device.IP);
                                    }
                                }
                                else
                                {
                                    // A ping answer within 1500 ms decides between sending the
                                    // power command and Wake-on-LAN, which is used only when the
                                    // device has it enabled. A failed ping, command or wake is
                                    // logged and the loop goes on to the next device.
                                    try
                                    {
                                        using Ping pingSender = new Ping();
                                        //not projector
                                        //try ping
                                        PingReply reply = await pingSender.SendPingAsync(device.IP, 1500);

                                        if (reply.Status == IPStatus.Success)
                                        {
                                            //ping success => send Power on Command
                                            Util.Log($"not projector _powerOnTime is {nowTime}");
                                            await MdaCommand.Instance.SetCommand(device.Model, "power", "ON", device.IP, "", "", 4660);
                                        }
                                        else if (device.WakeOnLAN)
                                        {
                                            await Communication.WakeOnLAN(device.MacAddress, device.IP);
                                            Util.Log(device.IP + " Wake On LAN");
                                        }
                                        else
                                        {
                                            Util.Log("Do nothing : Ping fail but not support Wake On LAN");
                                        }
                                    }
                                    catch
                                    {
                                        Util.Log(device.DeviceType + " power on fail");
                                    }
                                }
                            }
                        }
                        if (_powerOffTime == nowTime)
                        {
                            // Cleared before any await for the same reason as the power-on time.
                            _powerOffTime = DateTime.MaxValue;
                            foreach (var device in this.Info.DeviceList)
                            {
                                // Off commands to non-projector devices are sent without a ping or
                                // Wake-on-LAN step. Only that branch catches failures.
                                if (device.DeviceType == "projector" || device.DeviceType == "wps")
                                {
                                    if (device.Brand == "ZallaRo")
                                    {
                                        //zallaro projector
                                        Util.Log($"ZallaRo projector _powerOffTime is {nowTime}");
                                        await MdaCommand.Instance.AyncSend(device.Model, "Power", "Off", device.IP, 8000);
                                    }
                                    else
                                    {
                                        //not zallaro projector
                                        Util.Log($"NonZallaRo projector _powerOffTime is {nowTime}");
                                        await MdaCommand.Instance.PJLinkSetPowerOff(device.IP);
                                    }
                                }
                                else
                                {
                                    //not projector
                                    try
                                    {
                                        //try to send PowerOff command
                                        Util.Log($"not projector _powerOffTime is {nowTime}");
                                        await MdaCommand.Instance.SetCommand(device.Model, "power", "OFF", device.IP, "", "", 4660);
                                    }
                                    catch
                                    {
                                        Util.Log(device.DeviceType + " power off fail");
                                    }
                                }

                            }
                        }
                    }
                    //every second count schedule time
                    CountScheduleNextTime();
                }
                /// <summary>
                /// The constructor replaces this instance with its own timer, which is the one
                /// started and stopped.
                /// </summary>
                private System.Windows.Threading.DispatcherTimer _scheduleTimer = new System.Windows.Threading.DispatcherTimer();
                private int _state;
                public event PropertyChangedEventHandler PropertyChanged;
                private void OnPropertyChanged(string propName)
                {
                    if (PropertyChanged != null)
                    {
                        PropertyChanged(this, new PropertyChangedEventArgs(propName));
                    }
                }
                public int State
                {
                    get { return _state; }
                    set
                    {
                        _state = value;
                        OnPropertyChanged("State");
                    }
                }
                /// <summary>
                /// DateTime.MaxValue here means no pending action. Only ScheduleTick fires on
                /// these, and CountScheduleNextTime sets them.
                /// </summary>
                private DateTime _powerOnTime;
                private DateTime _powerOffTime;
                private bool _isChecked;
                private string _dateSlashTime;
                private string _target;
                private string _action;
                private SolidColorBrush _brush;
                private bool _isExpired;
                private bool _isEnabled;
                private Visibility _targetButtonVisibility;
                /// <summary>
                /// Setting true gives State 1 and black text, or grey if already expired. Setting
                /// false gives State 3 if expired, else 2, with grey text. IsExpired is read, so
                /// its value should be set first.
                /// </summary>
                public bool IsChecked
                {
                    get { return _isChecked; }
                    set
                    {
                        _isChecked = value;
                        if (value)
                        {
                            State = 1;
                            Brush = IsExpired ? new SolidColorBrush(Colors.LightGray) : new SolidColorBrush(Colors.Black);
                        }
                        else
                        {
                            State = IsExpired ? 3 : 2;
                            Brush = new SolidColorBrush(Colors.LightGray);
                        }
                        Util.Log($" schedule IsChecked  = {_isChecked}");
                        OnPropertyChanged("IsChecked");
                    }
                }
                public string DateSlashTime
                {
                    get { return _dateSlashTime; }
                    set
                    {
                        _dateSlashTime = value;
                        OnPropertyChanged("DateSlashTime");
                    }
                }
                public string Target
                {
                    get { return _target; }
                    set
                    {
                        _target = value;
                        OnPropertyChanged("Target");
                    }
                }
                public string Action
                {
                    get { return _action; }
                    set
                    {
                        _action = value;
                        OnPropertyChanged("Action");
                    }
                }
                public SolidColorBrush Brush
                {
                    get { return _brush; }
                    set
                    {
                        _brush = value;
                        OnPropertyChanged("Brush");
                    }
                }
                /// <summary>
                /// A change to true unchecks and disables the row. A change back to false enables
                /// and checks it again, even if the user had unchecked it. The field is assigned
                /// before IsChecked is set, so IsChecked sees the new expiry.
                /// </summary>
                public bool IsExpired
                {
                    get { return _isExpired; }
                    set
                    {
                        if (_isExpired != value)
                        {
                            _isExpired = value;

                            if (value)
                            {
                                IsChecked = false;
                                IsEnabled = false;
                                Brush = new SolidColorBrush(Colors.LightGray);
                            }
                            else
                            {
                                IsEnabled = true;
                                IsChecked = true;
                                // IsChecked was just set true, so this always picks black.
                                Brush = IsChecked ? new SolidColorBrush(Colors.Black) : new SolidColorBrush(Colors.LightGray);
                            }

                            OnPropertyChanged("IsExpired");
                        }
                    }
                }
                public bool IsEnabled
                {
                    get { return _isEnabled; }
                    set
                    {
                        _isEnabled = value;
                        OnPropertyChanged("IsEnabled");
                    }
                }
                public Visibility TargetButtonVisibility
                {
                    get { return _targetButtonVisibility; }
                    set
                    {
                        _targetButtonVisibility = value;
                        OnPropertyChanged("TargetButtonVisibility");
                    }
                }
                private Visibility _optionsVisibility = Visibility.Collapsed;
                /// <summary>
                /// 30 shows the row and 0 hides it. UpdateScheduleBySelectedDevice switches between
                /// them.
                /// </summary>
                private int _height = 30;
                public Visibility OptionsVisibility
                {
                    get { return _optionsVisibility; }
                    set
                    {
                        _optionsVisibility = value;
                        OnPropertyChanged("OptionsVisibility");
                    }
                }
                public int Height
                {
                    get { return _height; }
                    set
                    {
                        _height = value;
                        OnPropertyChanged("Height");
                    }
                }

            }
        }
    }

}
