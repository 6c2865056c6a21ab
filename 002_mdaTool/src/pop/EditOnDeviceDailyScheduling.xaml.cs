/*
 * Edits one device's daily power schedule in a modal window. The constructor loads the passed
 * DailyScheduleInfo into the controls, the handlers keep the weekday boxes and the Save button in
 * step, and Save writes the choices back into that same object. Times are held as "HH:mm" text,
 * "n/a" marks an unset value, and a custom repeat is stored as day abbreviations joined by '/'.
 * The caller passes the power-on times of the device's other schedules for a clash check, then
 * reads DialogResult and the object's IsEnableChecked flag.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using mdaTool.actionbar;

namespace mdaTool.pop
{
    /// <summary>
    /// EditOnDeviceDailyScheduling.xaml 的互動邏輯
    /// </summary>
    public partial class EditOnDeviceDailyScheduling : Window
    {
        private DailyScheduleInfo ScheduleInfo { get; }
        /// <summary>
        /// Slot 0 stays null so that indexes 1 to 7 match Monday to Sunday and the strWeek tables
        /// below, so every loop over the whole array must tolerate the null.
        /// </summary>
        private CheckBox[] CheckBoxes { get; } = new CheckBox[8];
        private string[] PowerOns { get; }
        public EditOnDeviceDailyScheduling(string deviceName, string deviceTime, string deviceModel, DailyScheduleInfo scheduleInfo, string[] otherPowerOns)
        {
            InitializeComponent();
            DataContext = this;
            LabelDeviceFieldName.Content = deviceName;
            // An unset ("n/a") time falls back to the device's current time so the picker still
            // holds a value; whether it is active comes from the check box below.
            DateTimeUpDownPowerOn.Value = DateTime.Parse(scheduleInfo.PowerOn == "n/a" ? deviceTime : scheduleInfo.PowerOn);
            DateTimeUpDownPowerOff.Value =  DateTime.Parse(scheduleInfo.PowerOff == "n/a" ? deviceTime : scheduleInfo.PowerOff);
            CheckBoxPowerOn.IsChecked = scheduleInfo.PowerOn != "n/a";
            CheckBoxPowerOff.IsChecked = scheduleInfo.PowerOff != "n/a";
            // Input choices are the discrete value names of the model's first "Video Source"
            // function. "NoChange" is put first, and a saved source missing from the list gives
            // index -1, which leaves nothing selected.
            var inputSourceTag = MdaCommand.Instance.models[deviceModel].response.devices[0].functions
                .Where(item => item.function_name == "Video Source").ElementAt(0).values[0].value_discrete.Select(item => item.value_discrete_name).ToList();
            inputSourceTag.Insert(0, "NoChange");
            ComboBoxInputSource.ItemsSource = inputSourceTag;
            ComboBoxInputSource.SelectedIndex = inputSourceTag.IndexOf(scheduleInfo.InputSource);
            
            CheckBoxes[1] = CheckBoxMonday;
            CheckBoxes[2] = CheckBoxTuesday;
            CheckBoxes[3] = CheckBoxWednesday;
            CheckBoxes[4] = CheckBoxThursday;
            CheckBoxes[5] = CheckBoxFriday;
            CheckBoxes[6] = CheckBoxSaturday;
            CheckBoxes[7] = CheckBoxSunday;

            var weekDayTag = new[] { "EveryDay", "Weekday", "Weekend", "Custom day" };
            // A stored frequency that is not a preset name selects the fourth entry. Setting the
            // index can run ComboBoxRepeat_SelectionChanged, so the boxes are put into the array
            // before this line and the custom days are ticked only after it.
            ComboBoxRepeat.SelectedIndex = weekDayTag.Contains(scheduleInfo.Frequence) ? Array.IndexOf(weekDayTag, scheduleInfo.Frequence) : 3;
            // "n/a" is excluded because it contains '/' and would otherwise be split like a day
            // list; for example "Mon/Wed" splits into Mon and Wed, which map to indexes 1 and 3.
            if (!weekDayTag.Contains(scheduleInfo.Frequence) && scheduleInfo.Frequence != "n/a")
            {
                var day = scheduleInfo.Frequence.Split('/');
                var strWeek = new[] { string.Empty, "Mon", "Tue", "Wed", "Thu", "Fri", "Sat", "Sun" };
                foreach (var i in strWeek.Select((item, index) => day.Contains(item) ? index : -1).Where(i => i != -1).ToArray())
                {
                    CheckBoxes[i].IsChecked = true;
                }
            }
            this.ScheduleInfo = scheduleInfo;
            PowerOns = otherPowerOns;
            CheckBtnIsEnable();
        }
        private void ButtonSave_Click(object sender, RoutedEventArgs e)
        {
            // A clash with another schedule's power-on time, for example both at "07:30", only
            // warns, and the save still goes on.
            if ((bool)CheckBoxPowerOn.IsChecked && PowerOns.Any(item => item == DateTime.Parse(DateTimeUpDownPowerOn.Value.ToString()).ToString("HH:mm")))
            {
                //schedule conflict
                var conflictTitle = "Schedule Conflict";
                var conflictMessage = "There is already scheduled task starting at the same time for the same device. \n\n This can lead to improper operation. Please have a check and correct them.";
                var conflictDialog = new Dialog(conflictTitle, conflictMessage, "OK");
                conflictDialog.ShowDialog();
            }

            this.ScheduleInfo.IsPowerOn = (bool)CheckBoxPowerOn.IsChecked;
            // A disabled action is stored as "00:00"; its Is flag being false tells it apart from
            // a real midnight.
            this.ScheduleInfo.PowerOn = this.ScheduleInfo.IsPowerOn ? DateTime.Parse(DateTimeUpDownPowerOn.Value.ToString()).ToString("HH:mm") : "00:00";

            this.ScheduleInfo.IsPowerOff = (bool)CheckBoxPowerOff.IsChecked;
            this.ScheduleInfo.PowerOff = this.ScheduleInfo.IsPowerOff ? DateTime.Parse(DateTimeUpDownPowerOff.Value.ToString()).ToString("HH:mm") : "00:00";

            this.ScheduleInfo.InputSource = ComboBoxInputSource.SelectedValue?.ToString() ?? "NoChange";
            this.ScheduleInfo.Frequence = ((ComboBoxItem)ComboBoxRepeat.SelectedItem).Name;

            var strWeek = new[] { string.Empty, "Mon", "Tue", "Wed", "Thu", "Fri", "Sat", "Sun" };
            if (((ComboBoxItem)ComboBoxRepeat.SelectedItem).Name.Equals("Custom_day"))
            {
                this.ScheduleInfo.Frequence = string.Empty;
                // Collects the indexes of ticked boxes in order and skips the null slot 0, so
                // ticking Mon, Wed and Fri gives 1, 3, 5 and the loop below builds "Mon/Wed/Fri".
                var frequenceNum = CheckBoxes.Select((item, index) => {
                    if (item == null || (bool)!item.IsChecked)
                    {
                        return -1;
                    }
                    return index;
                }).Where(i => i != -1).ToArray();

                var start = 0;
                foreach (var item in frequenceNum)
                {
                    this.ScheduleInfo.Frequence += (start++ == 0 ? string.Empty : "/") + strWeek[item];
                }
            }

            var title = CultureHelper.Translate("Enable_Task_Now");
            var message = CultureHelper.Translate("Do_you_want_to_enable_the_scheduled_task_right_away") + "?\n" +
                "On(" + this.ScheduleInfo.PowerOn + "), " + this.ScheduleInfo.InputSource + ", Off(" + this.ScheduleInfo.PowerOff + "), " + this.ScheduleInfo.Frequence + "\n\n" +
                CultureHelper.Translate("the_task_is_already_saved");
            var isEnableDialog = new Dialog(title, message, CultureHelper.Translate("BtnYes"), CultureHelper.Translate("BtnNo"), false);
            isEnableDialog.ShowDialog();
            // The caller gets true whether the user answers Yes or No, since the data is saved
            // either way; only Yes sets IsEnableChecked on the edited object.
            this.DialogResult = true;
            if ((bool)isEnableDialog.DialogResult)
            {
                this.ScheduleInfo.IsEnableChecked = true;
                this.Close();
            }
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        private void ComboBoxRepeat_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The event can fire while InitializeComponent builds the window, before the array is
            // filled.
            if (CheckBoxes.All(item => item == null))
            {
                return;
            }
            // Each preset first clears and locks all seven day boxes and then ticks its own days;
            // only Custom_day unlocks them, leaving them empty for the user to pick.
            var sele = (ComboBoxRepeat.SelectedItem as ComboBoxItem).Name;
            for (var i = 1; i <= 7; i++)
            {
                CheckBoxes[i].IsEnabled = false;
                CheckBoxes[i].IsChecked = false;
            }
            switch (sele)
            {
                case "EveryDay":
                    for (var i = 1; i <= 7; i++)
                    {
                        CheckBoxes[i].IsChecked = true;
                    }
                    break;
                case "Weekday":
                    for (var i = 1; i <= 5; i++)
                    {
                        CheckBoxes[i].IsChecked = true;
                    }
                    break;
                case "Weekend":
                    for (var i = 6; i <= 7; i++)
                    {
                        CheckBoxes[i].IsChecked = true;
                    }
                    break;
                case "Custom_day":
                    for (var i = 1; i <= 7; i++)
                    {
                        CheckBoxes[i].IsChecked = false;
                        CheckBoxes[i].IsEnabled = true;
                    }
                    break;
            }
            CheckBtnIsEnable();
        }

        private void CheckBtnIsEnable_Click(object sender, RoutedEventArgs e)
        {
            CheckBtnIsEnable();
        }
        private void CheckBtnIsEnable()
        {
            // Save is allowed only when power on or power off is active and at least one day is
            // ticked; the null slot 0 counts as unticked.
            var powerIsCheck = (bool)CheckBoxPowerOn.IsChecked || (bool)CheckBoxPowerOff.IsChecked;
            var dayIsCheck = CheckBoxes.Any(item => item == null ? false : (bool)item.IsChecked == true);
            ButtonSave.IsEnabled = powerIsCheck && dayIsCheck;
        }
    }
}
