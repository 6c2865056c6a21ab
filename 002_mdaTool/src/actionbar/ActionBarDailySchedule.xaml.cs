/*
 * A WPF control that shows one device's clock and its on-device daily schedule rows, and converts
 * between the device's packed schedule bytes and the display strings in DailyScheduleInfo. Data
 * read from the device comes in through UpdateDateTime and UpdateScheduleInfoObj, which fill
 * DeviceTime and the rows. Edits made through the buttons and checkboxes go back out through
 * SendScheduleCommand, which packs each row into timer and day bytes and sends them with
 * MdaCommand.Instance, using DeviceModel and DeviceIP. CheckRepeat marks rows that share a
 * power-on time through IsConfig. The control is its own DataContext, so its property change
 * events refresh the bound labels.
 */
using mdaTool.pop;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Controls;

namespace mdaTool.actionbar
{
    /// <summary>
    /// ActionBarDailySchedule.xaml 的互動邏輯
    /// </summary>
    public partial class ActionBarDailySchedule : UserControl, INotifyPropertyChanged
    {
        private string deviceName;
        private string deviceTime;
        /// <summary>
        /// DeviceTime starts as "n/a". ButtonEdit_Click and UpdateDateTime use that same marker to
        /// mean the device time is unknown.
        /// </summary>
        public ActionBarDailySchedule(string deviceName, string deviceModel, string deviceIp)
        {
            InitializeComponent();
            // With the control as DataContext, XAML bindings resolve against DeviceName,
            // DeviceTime and ScheduleList directly.
            this.DataContext = this ; // global used.
            DeviceName = deviceName;
            DeviceModel = deviceModel; 
            DeviceIP = deviceIp;
            DeviceTime = "n/a";
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises the event only when a handler is attached, so setting a property before any
        /// binding exists is harmless.
        /// </summary>
        private void OnPropertyChanged(string propName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }
        /// <summary>
        /// The setter raises PropertyChanged so a bound label picks up a new name at runtime.
        /// </summary>
        public string DeviceName
        {
            get { return deviceName; }
            set
            {
                deviceName = value;
                OnPropertyChanged("DeviceName");
            }
        }

        // device IP for raw command
        public string DeviceIP { get; set; } = "";
        // init Schedule data
        public short ScheduleItemCount { get; } = 7;  // fix 7 for device SL Request
        /// <summary>
        /// A row's position here, plus one, is the schedule number that SendScheduleCommand(data)
        /// sends to the device.
        /// </summary>
        public ObservableCollection<DailyScheduleInfo> ScheduleList { get; } = new ObservableCollection<DailyScheduleInfo>();

        public string DeviceTime
        {
            get { return deviceTime; }
            set
            {
                deviceTime = value;
                OnPropertyChanged("DeviceTime"); // for runtime binding update label content.
            }
        }

        /// <summary>
        /// Passed unchanged to every MdaCommand call this control makes.
        /// </summary>
        public string DeviceModel { get; set; }


        // click to edit new schedule 
        private async void Button_AddSchedule_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // The dialog receives this control rather than a copy of the time, so it works on this
            // instance's properties.
            EditDeviceTime editDailySchedule = new EditDeviceTime(this);
            editDailySchedule.ShowDialog();
            // send command to device. if user confirm that.

            if (editDailySchedule.DialogResult == true)
            {
                // DeviceTime is parsed after the dialog closes: Save has set it to the chosen date
                // and time, which is what gets sent. Parsing follows the current culture.
                DateTime time = DateTime.Parse(DeviceTime);
                // apply in device
                await MdaCommand.Instance.SetRTCCommand(DeviceModel, "RTC Year", time.Year.ToString().Substring(2), DeviceIP);
                // Month, day, hour and minute are left-padded to three characters (month 5 gives
                // "005"), while the year above is sent as its last two digits (2024 gives "24").
                // Each await finishes before the next field goes out, so the fields are sent in
                // order from year to minute.
                await MdaCommand.Instance.SetRTCCommand(DeviceModel, "RTC Month", time.Month.ToString().PadLeft(3, '0'), DeviceIP);
                await MdaCommand.Instance.SetRTCCommand(DeviceModel, "RTC Day", time.Day.ToString().PadLeft(3, '0'), DeviceIP);
                await MdaCommand.Instance.SetRTCCommand(DeviceModel, "RTC Hour", time.Hour.ToString().PadLeft(3, '0'), DeviceIP);
                await MdaCommand.Instance.SetRTCCommand(DeviceModel, "RTC Minute", time.Minute.ToString().PadLeft(3, '0'), DeviceIP);
            }
        }

        /// <summary>
        /// The clicked button's DataContext is the row it sits in, and that row object is edited in
        /// place by the dialog.
        /// </summary>
        private void ButtonEdit_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            var btn = sender as Button;
            var RowData = btn.DataContext as DailyScheduleInfo;
            // When the device clock is unknown, the PC clock is given to the dialog instead.
            string deviceTime = DeviceTime != "n/a" ? DeviceTime : DateTime.Now.ToString();
            // Holds the power-on times of every other row, including "n/a" for empty rows. The
            // edited row is left out so that its own time does not count against it.
            string[] timeBlackList = ScheduleList.Where(item => item != RowData).Select(item => item.PowerOn).ToArray();
            EditOnDeviceDailyScheduling subWindow = new EditOnDeviceDailyScheduling(DeviceName, deviceTime, DeviceModel, RowData, timeBlackList);
            subWindow.ShowDialog();
            // update and resend to device for the selected Schedule item
            CheckRepeat();
            // After the dialog closes, the duplicate flags are recomputed over all rows and the
            // edited row is resent, numbered by its list position.
            SendScheduleCommand(RowData);
        }

        /// <summary>
        /// Clears every IsConfig flag, then walks the rows in order. The first row with each
        /// power-on time is remembered by its index, and any later row with the same time flags
        /// both itself and that first row. For example, times "08:00", "n/a", "08:00" flag rows 0
        /// and 2. Rows showing "n/a" are never stored, so they are never flagged.
        /// </summary>
        public void CheckRepeat()
        {
            Dictionary<string, int> dict = new Dictionary<string, int>();
            ScheduleList.ToList().ForEach(item => item.IsConfig = false);
            // Select is lazy; ToList forces the lambda to run over every row, and the resulting
            // list is discarded.
            _ = ScheduleList.Select((item, index) =>
            {
                bool repeat = dict.ContainsKey(item.PowerOn);
                if (!repeat && item.PowerOn != "n/a")
                {
                    dict.Add(item.PowerOn, index);
                }
                else if (repeat)
                {
                    ScheduleList.ElementAt(dict[item.PowerOn]).IsConfig = true;
                    item.IsConfig = true;
                }
                return item;
            }).ToList();
        }

        private void ButtonReset_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            var btn = sender as Button;
            DailyScheduleInfo data = btn.DataContext as DailyScheduleInfo;

            // reset current Schedule if (user agrees) send to device.
            string resetTitle = CultureHelper.Translate("Reset_Scheduled_Task");
            // The message is built from the row's values before the reset, so the user sees what
            // will be removed.
            string resetContent = CultureHelper.Translate("Following_scheduled_task_will_be_removed") + ".\n\n" + CultureHelper.Translate("On_") + "(" + data.PowerOn + "), " + data.InputSource + ", " + CultureHelper.Translate("Off_") + "(" + data.PowerOff + "), " + data.Frequence + ",\n" + DeviceName + "\n\n" + CultureHelper.Translate("This_cannot_be_undone_Please_confirm_the_operation");

            string okText = CultureHelper.Translate("BtnReset");
            string cancelText = CultureHelper.Translate("BtnCancel");

            Dialog subWindow = new Dialog(resetTitle, resetContent, okText, cancelText, false);
            subWindow.ShowDialog();

            if (subWindow.DialogResult == true)
            {
                // After the reset, the row sends a timer byte holding only its schedule number, a
                // day byte of 0 (because "n/a" matches no weekday), all four times as 0, and input
                // "NoChange".
                InitializeDailyObject(data);

                // send command to device.
                SendScheduleCommand(data);
            }
        }

        private void CheckBox_Schedule_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // send to device.
            DailyScheduleInfo data = ((System.Windows.Controls.CheckBox)sender).DataContext as DailyScheduleInfo;
            // Resends the row whose checkbox was clicked, using whatever values the row holds at
            // that moment.
            SendScheduleCommand(data);
        }

        private void ButtonScheduleDeviceList_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Pop up window for device time information
            string title = CultureHelper.Translate("Device_Time_Information");
            string content = CultureHelper.Translate("On_device_Daily_Scheduling_is_operated_based_on_the_time_clock_setting_in_the_device") + "\n\n" + CultureHelper.Translate("It_is_important_to_make_sure_the_Device_Time_is_set_correctly_Please_have_a_check");
            var ok = "OK";

            Dialog subWindow = new Dialog(title, content, ok);
            // Show rather than ShowDialog, so this notice does not block the control.
            subWindow.Show();
        }

        /// <summary>
        /// Setting Frequence to "n/a" also sets IsEnable to false through that property's setter.
        /// </summary>
        public void InitializeDailyObject(DailyScheduleInfo obj)
        {
            obj.IsPowerOn = false;
            obj.IsPowerOff = false;
            obj.PowerOn = "n/a";
            obj.PowerOff = "n/a";
            obj.InputSource = "NoChange";
            obj.Frequence = "n/a";
            obj.IsEnableChecked = false;
        }

        // This is for getting On/Off Time Format, EX (input:00, 30, output: 00:30)
        private string GetHourMinuteTime(string hour, string minute)
        {
            // Leading zeros are stripped, then the value is padded back to two digits. For
            // example, "008" and "030" give "08:30", and "000" is trimmed to "" and gives "00". A
            // value longer than two digits after trimming is kept whole.
            return hour.TrimStart(new char[] { '0' }).PadLeft(2, '0') + ":" + minute.TrimStart(new char[] { '0' }).PadLeft(2, '0');
        }

        // This is for getting Setting Value Mapping
        private bool GetTimeSettingValueMapping(byte timerSetting, string propertyName)
        {
            // Reads a single flag from the timer byte. For example, 0b01100011 gives isEnable
            // true, isOn true and isOff false. Any other property name returns false.
            bool result = false;
            switch (propertyName)
            {
                case "isOff": // Bit4(pOff:PowerOff)
                    result = (timerSetting & 0b00010000) == 0b00010000 ? true : false;
                    break;
                case "isOn": // Bit5(pOn:PowerOn)
                    result = (timerSetting & 0b00100000) == 0b00100000 ? true : false;
                    break;
                case "isEnable": // Bit6(Enable)
                    result = (timerSetting & 0b01000000) == 0b01000000 ? true : false;
                    break;
            }

            return result;
        }


        // mapp timer setting to bytes
        private byte GetTimerSettingStringMapping(byte no, DailyScheduleInfo info)
        {
            // Enable schedule
            byte enable = (byte)(info.IsEnableChecked ? 0b01000000 : 0b00000000);
            // Enable PowerOn schedule
            byte pOn = (byte)(info.IsPowerOn ? 0b00100000 : 0b00000000);
            // Enable PowerOff schedule
            byte pOff = (byte)(info.IsPowerOff ? 0b00010000 : 0b00000000);
            // setting Schedule No.
            byte setNo = no;

            // The inverse of GetTimeSettingValueMapping. The flags occupy bits 4 to 6 and the
            // schedule number sits in the low bits, so a number of 15 or less stays clear of the
            // flags. For example, an enabled row with power-on only and number 3 gives 64 + 32 + 3
            // = 99.
            return (byte)(enable + pOn + pOff + setNo);
        }

        // This is for getting day setting value mapping
        private string GetDaySettingValueMapping(byte daySetting)
        {
            // Bit 0 is Sunday and is stored at index 7, while bits 1 to 6 (Monday to Saturday) go
            // to indices 1 to 6. Index 0 is unused and stays false, and bit 7 is never read.
            bool[] result = new bool[8];
            byte boor = 1;
            result[7] = (daySetting & boor) == boor;
            for (int index = 1; index <= 6; index++)
            {
                boor = (byte)(boor << 1);
                result[index] = (daySetting & boor) == boor;
            }

            string frequency = "";
            List<bool> list = result.ToList();

            // The range 1 to 7 covers all seven days, so 0b01111111 gives "EveryDay". Likewise
            // 0b00111110 gives "Weekday" and 0b01000001 gives "Weekend".
            if (list.GetRange(1, 7).All(item => item == true))
            {
                frequency = "EveryDay";
            }
            else if (list.GetRange(1, 5).All(item => item == true) && list.GetRange(6, 2).All(item => item == false))
            {
                frequency = "Weekday";
            }
            else if (list.GetRange(6, 2).All(item => item == true) && list.GetRange(1, 5).All(item => item == false))
            {
                frequency = "Weekend";
            }
            else
            {
                string[] weekday = { "", "Mon", "Tue", "Wed", "Thu", "Fri", "Sat", "Sun" };
                int i = 0;
                // Lists the set days in Monday-to-Sunday order. For example, 0b00000011 (Sunday
                // and Monday) gives "Mon/Sun".
                foreach (int intDay in list.Select((item, index) => item == true ? index : -1).Where(dayIndex => dayIndex != -1))
                {
                    frequency += (i++ == 0 ? "" : "/") + weekday[intDay];
                }
            }

            // A day byte of 0 sets no day, so it maps to "n/a".
            if (frequency != "") { return frequency; }
            else { return "n/a"; }
        }

        // This is for getting day setting string mapping
        private byte GetDaySettingStringMapping(string frequence, string days = "default")
        {
            // The inverse of GetDaySettingValueMapping. Named patterns map to fixed bytes, and any
            // other string is read as a "/"-separated day list.
            byte daySetting = 0;
            switch (frequence)
            {
                case "EveryDay":
                case "everyday":
                case "daily":
                    daySetting = 0b01111111;
                    break;
                case "Weekday":
                case "weekday":
                    daySetting = 0b00111110;
                    break;
                case "Weekend":
                case "weekend":
                    daySetting = 0b01000001;
                    break;
                default:
                    // frequence with "Sun/Mon" format
                    string[] weekday = { "", "Mon", "Tue", "Wed", "Thu", "Fri", "Sat", "Sun" };
                    string[] day;
                    // user defined day setting.
                    if (days == "default")
                        day = frequence.Split('/');
                    else
                        day = days.Split('/'); // overwritten

                    // Day names match regardless of case. Monday to Saturday add 2^index (2 up to
                    // 64) and Sunday adds 1, so "Mon/Sun" gives 3, which maps back to "Mon/Sun".
                    // "n/a" matches nothing and gives 0. The sum is at most 127, so the cast to
                    // byte cannot overflow.
                    daySetting = (byte)weekday.Select((item, index) =>
                    {
                        bool isEqual = day.Contains(item, StringComparer.OrdinalIgnoreCase);
                        bool isSun = isEqual && (item == "Sun" || item == "sun");
                        return isEqual == false ? 0 : isSun == false ? Math.Pow(2, index) : 1;
                    }).Sum();
                    break;
            }
            return daySetting;
        }

        // update rtc time in runtime.
        public void UpdateDateTime(string year, string month, string day, string hour, string minute)
        {
            // If any field is "-1" or empty, the whole time is shown as "n/a".
            bool NeedUpdateDateTime = new string[] { year, month, day, hour, minute }.Any(item => item == "-1" || item == "");
            // The year is prefixed with "2", and the other fields are normalised to two digits.
            // For example, ("024", "005", "009", "013", "007") gives "2024/05/09 13:07".
            DeviceTime = NeedUpdateDateTime ? "n/a" : "2" + year + "/" + month.TrimStart(new char[] { '0' }).PadLeft(2, '0') + "/" + day.TrimStart(new char[] { '0' }).PadLeft(2, '0') + " " + GetHourMinuteTime(hour, minute);
        }

        // update On-Device schedule info in runtime
        public void UpdateScheduleInfoObj(byte[] r, DailyScheduleInfo obj)
        {
            // ParseRTCSchedule splits the response bytes r into raw fields, and the mappers below
            // turn them into the row's display strings.
            byte timerSetting, daySetting;
            string OnHour, OnMinute, OffHour, OffMinute, inputSource;

            MdaCommand.Instance.ParseRTCSchedule(
                r,
                DeviceModel,
                out timerSetting,
                out daySetting,
                out OnHour,
                out OnMinute,
                out OffHour,
                out OffMinute,
                out inputSource
            );

            // mapping items in string display
            obj.Frequence = GetDaySettingValueMapping(daySetting); // in day
            obj.IsEnableChecked = GetTimeSettingValueMapping(timerSetting, "isEnable"); // bit 6
            // A time is shown only when its flag bit is set; otherwise it shows "n/a" even if hour
            // and minute bytes were received.
            obj.PowerOn = GetTimeSettingValueMapping(timerSetting, "isOn") ? GetHourMinuteTime(OnHour, OnMinute) : "n/a";  // in hour, min , with bit 5
            obj.PowerOff = GetTimeSettingValueMapping(timerSetting, "isOff") ? GetHourMinuteTime(OffHour, OffMinute) : "n/a"; // in hour, min  with bit 4
            // The input source is kept only when some day is scheduled.
            obj.InputSource = obj.Frequence != "n/a" ? inputSource : "NoChange";
        }


        /// <summary>
        /// The caller supplies the schedule number, and days, when not "default", replaces the
        /// row's Frequence as the day list. Here a null or empty time sends 0, whereas the other
        /// overload checks for "n/a".
        /// </summary>
        public async void SendScheduleCommand(DailyScheduleInfo data, byte no, string days)
        {
            // day setting mapping. bit0~7

            byte timerSetting = GetTimerSettingStringMapping(no, data);
            byte daySetting = GetDaySettingStringMapping(data.Frequence, days);

            byte OnHour = data.PowerOn != null && data.PowerOn != "" ? Convert.ToByte(data.PowerOn.Split(':')[0]) : (byte)0;
            byte OnMin = data.PowerOn != null && data.PowerOn != "" ? Convert.ToByte(data.PowerOn.Split(':')[1]) : (byte)0;
            byte OffHour = data.PowerOff != null && data.PowerOff != "" ? Convert.ToByte(data.PowerOff.Split(':')[0]) : (byte)0;
            byte OffMin = data.PowerOff != null && data.PowerOff != "" ? Convert.ToByte(data.PowerOff.Split(':')[1]) : (byte)0;

            await MdaCommand.Instance.SetRTCSchedule(
                DeviceModel,
                timerSetting,
                daySetting,
                OnHour,
                OnMin,
                OffHour,
                OffMin,
                data.InputSource,
                DeviceIP
            );

        }
        public async void SendScheduleCommand(DailyScheduleInfo data)
        {
            // The first row is schedule 1. A row not in the list gets IndexOf -1, so it is sent
            // with number 0.
            byte no = (byte)(ScheduleList.IndexOf(data) + 1);

            // day setting mapping. bit0~7
            byte timerSetting = GetTimerSettingStringMapping(no, data);
            byte daySetting = GetDaySettingStringMapping(data.Frequence);

            // "08:30" is split into hour 8 and minute 30, while "n/a" or null sends 0.
            byte OnHour = data.PowerOn != null && data.PowerOn != "n/a" ? Convert.ToByte(data.PowerOn.Split(':')[0]) : (byte)0;
            byte OnMin = data.PowerOn != null && data.PowerOn != "n/a" ? Convert.ToByte(data.PowerOn.Split(':')[1]) : (byte)0;
            byte OffHour = data.PowerOff != null && data.PowerOff != "n/a" ? Convert.ToByte(data.PowerOff.Split(':')[0]) : (byte)0;
            byte OffMin = data.PowerOff != null && data.PowerOff != "n/a" ? Convert.ToByte(data.PowerOff.Split(':')[1]) : (byte)0;

            await MdaCommand.Instance.SetRTCSchedule(
                DeviceModel,
                timerSetting,
                daySetting,
                OnHour,
                OnMin,
                OffHour,
                OffMin,
                data.InputSource,
                DeviceIP
            );
        }

        /// <summary>
        /// The column widths add up to 490, which fits inside the 630 border.
        /// </summary>
        public void SetBigPage()
        {
            // big Page width: SideBar + OnDevice = (320) + (310)
            BorderDatagrid.Width = 630;
            ColumnEnable.Width = 60;
            ColumnOn.Width = 85;
            ColumnOff.Width = 85;
            ColumnInputSource.Width = 120;
            ColumnFrequency.Width = 140;
        }
        /// <summary>
        /// The column widths add up to 270, which fits inside the 340 border.
        /// </summary>
        public void SetSmallPage()
        {
            // small Page: MainControl = (340)
            BorderDatagrid.Width = 340;
            ColumnEnable.Width = 50;
            ColumnOn.Width = 35;
            ColumnOff.Width = 35;
            ColumnInputSource.Width = 80;
            ColumnFrequency.Width = 70;
        }
    }

    /// <summary>
    /// One schedule row. Every property except IsPowerOn and IsPowerOff raises PropertyChanged, so
    /// the grid refreshes when the rows are changed from code.
    /// </summary>
    public class DailyScheduleInfo : INotifyPropertyChanged
    {
        private bool isEnableChecked;
        /// <summary>
        /// Never set directly here; it is derived from frequence in the Frequence setter.
        /// </summary>
        private bool isEnable;
        /// <summary>
        /// Set by CheckRepeat when this row's power-on time matches another row's.
        /// </summary>
        private bool isConfig;
        private string powerOn;
        private string powerOff;
        private string inputSource;
        private string frequence;

        public bool IsEnableChecked { get { return isEnableChecked; } set { isEnableChecked = value; OnPropertyChanged("IsEnableChecked"); } }
        public bool IsEnable { get { return isEnable; } set { isEnable = value; OnPropertyChanged("IsEnable"); } }
        public bool IsConfig { get { return isConfig; } set { isConfig = value; OnPropertyChanged("IsConfig"); } }

        /// <summary>
        /// These two properties raise no change event. They feed the power-on and power-off flag
        /// bits when the row is sent.
        /// </summary>
        public bool IsPowerOn { get; set; }
        public bool IsPowerOff { get; set; }
        public string PowerOn { get { return powerOn; } set { powerOn = value; OnPropertyChanged("PowerOn"); } }
        public string PowerOff { get { return powerOff; } set { powerOff = value; OnPropertyChanged("PowerOff"); } }
        public string InputSource { get { return inputSource; } set { inputSource = value; OnPropertyChanged("InputSource"); } }
        public string Frequence { 
            get 
            { 
                return frequence; 
            } 
            set 
            { 
                frequence = value;
                // A row counts as enabled whenever its frequency is anything other than "n/a",
                // including null.
                IsEnable = frequence != "n/a";
                OnPropertyChanged("Frequence"); 
            } 
        }


        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Same pattern as the control's own helper: nothing is raised when no handler is attached.
        /// </summary>
        private void OnPropertyChanged(string propName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }
    }
}
