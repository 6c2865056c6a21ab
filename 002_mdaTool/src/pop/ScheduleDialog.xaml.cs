/*
 * Edits a ScheduleInfo for power-on and power-off scheduling. The constructor copies every field
 * into the controls. The handlers keep the Accept button's enabled state and the Custom-only week
 * controls in step with the checkboxes, combo box and week count. The start date is tracked in
 * _startDate as the last date that parsed. ButtonAccept_Click copies all controls back into the
 * same ScheduleInfo object and sets DialogResult, so the caller sees changes only after Accept.
 * The one exception is a "New" frequency, which the constructor rewrites at once.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace mdaTool.pop
{
    /// <summary>
    /// Interaction logic for ScheduleDialog.xaml
    /// </summary>
    public partial class ScheduleDialog : Window
    {
        /// <summary>
        /// The caller's object; changes made here are visible to the caller.
        /// </summary>
        private ScheduleInfo _info;
        /// <summary>
        /// Last start date that parsed successfully. Accept stores this value, not the raw box
        /// text.
        /// </summary>
        private DateTime _startDate;

        public ScheduleDialog(ScheduleInfo info)
        {
            InitializeComponent();
            this.DataContext = this;

            _info = info;

            ComboBoxFrequency.SelectedIndex = -1;
            // SelectedValue is later matched against these strings, so Frequency must be one of
            // them for a selection to show.
            ComboBoxFrequency.ItemsSource = new List<string> { "Once", "Daily", "Weekly", "Monthly", "Custom" };

            // "New" marks an info made by ScheduleInfo(deviceList). It becomes "Once" before the
            // combo box is set, so a new task starts as Once, and the title and button read as
            // adding rather than saving.
            if (_info.Frequency == "New")
            {
                _info.Frequency = "Once";
                Title = CultureHelper.Translate("Title_Add_schedule_task");
                ButtonAccept.Content = CultureHelper.Translate("BtnAdd");
            }
            else
            {
                Title = CultureHelper.Translate("Edit_schedule_task");
                ButtonAccept.Content = CultureHelper.Translate("BtnSave");
            }


            // With more than one device the label gets a count, for example three devices give
            // "Multiple (3 Devices)", and the device list button is shown. An empty list also
            // takes this branch and gives "Multiple (0 Devices)".
            LabelTargetContent.Content = (_info.DeviceList.Count == 1) ? _info.Target : _info.Target + string.Format(" ({0} Devices)", _info.DeviceList.Count);
            ButtonTargetDeviceList.Visibility = _info.DeviceList.Count == 1 ? Visibility.Collapsed : Visibility.Visible;

            // Each time control is enabled only while its checkbox is checked, but its value is
            // loaded either way.
            CheckBoxPowerOn.IsChecked = _info.IsPowerOnChecked;
            LabelPowerOn.IsEnabled = _info.IsPowerOnChecked;
            DateTimeUpDownPowerOn.IsEnabled = _info.IsPowerOnChecked;
            DateTimeUpDownPowerOn.Value = _info.PowerOnTime;

            CheckBoxPowerOff.IsChecked = _info.IsPowerOffChecked;
            LabelPowerOff.IsEnabled = _info.IsPowerOffChecked;
            DateTimeUpDownPowerOff.IsEnabled = _info.IsPowerOffChecked;
            DateTimeUpDownPowerOff.Value = _info.PowerOffTime;

            ComboBoxFrequency.SelectedValue = (_info.Frequency);
            // The week count and weekday boxes can be used only for Custom. They are still loaded
            // and saved for every other frequency.
            if (_info.Frequency == "Custom")
            {
                LabelEvery.IsEnabled = true;
                LabelWeek.IsEnabled = true;
                TextBoxWeekNum.IsEnabled = true;
                GridWeekDayCheckBox.IsEnabled = true;
            }
            else
            {
                LabelEvery.IsEnabled = false;
                LabelWeek.IsEnabled = false;
                TextBoxWeekNum.IsEnabled = false;
                GridWeekDayCheckBox.IsEnabled = false;
            }

            TextBoxWeekNum.Text = _info.WeekNum.ToString();
            CheckBoxSunday.IsChecked = _info.IsSundayChecked;
            CheckBoxMonday.IsChecked = _info.IsMondayChecked;
            CheckBoxTuesday.IsChecked = _info.IsTuesdayChecked;
            CheckBoxWednesday.IsChecked = _info.IsWednesdayChecked;
            CheckBoxThursday.IsChecked = _info.IsThursdayChecked;
            CheckBoxFriday.IsChecked = _info.IsFridayChecked;
            CheckBoxSaturday.IsChecked = _info.IsSaturdayChecked;

            // The box shows yyyy/MM/dd text, while _startDate keeps the full value, time of day
            // included, until a new date is picked or typed.
            TextBoxDate.Text = _info.StartDate.ToString("yyyy/MM/dd");
            _startDate = _info.StartDate;
        }

        /// <summary>
        /// The label and time field follow the checkbox, and Accept is re-evaluated.
        /// </summary>
        private void CheckBoxPowerOn_Click(object sender, RoutedEventArgs e)
        {
            LabelPowerOn.IsEnabled = (bool)CheckBoxPowerOn.IsChecked;
            DateTimeUpDownPowerOn.IsEnabled = (bool)CheckBoxPowerOn.IsChecked;

            // At least one of power on and power off must be checked, and the week count valid,
            // for Accept to be enabled.
            if (CheckBoxPowerOn.IsChecked == false && CheckBoxPowerOff.IsChecked == false)
            {
                ButtonAccept.IsEnabled = false;
            }
            else
            {
                // For example "0", "100" or "abc" disable Accept, and "1" to "99" enable it.
                ButtonAccept.IsEnabled = int.TryParse(TextBoxWeekNum.Text, out int num) && num >= 1 && num <= 99;
            }
        }

        /// <summary>
        /// Same rule as CheckBoxPowerOn_Click, applied to the power-off pair.
        /// </summary>
        private void CheckBoxPowerOff_Click(object sender, RoutedEventArgs e)
        {
            LabelPowerOff.IsEnabled = (bool)CheckBoxPowerOff.IsChecked;
            DateTimeUpDownPowerOff.IsEnabled = (bool)CheckBoxPowerOff.IsChecked;

            if (CheckBoxPowerOn.IsChecked == false && CheckBoxPowerOff.IsChecked == false)
            {
                ButtonAccept.IsEnabled = false;
            }
            else
            {
                ButtonAccept.IsEnabled = int.TryParse(TextBoxWeekNum.Text, out int num) && num >= 1 && num <= 99;
            }
        }

        private void TextBoxWeekNum_TextChanged(object sender, TextChangedEventArgs e)
        {

            // The week count must be a whole number from 1 to 99, otherwise Accept is disabled.
            // This check runs whatever the frequency is. Accept also stays disabled while neither
            // power on nor power off is checked.
            if (int.TryParse((sender as TextBox)?.Text, out int num) && num >= 1 && num <= 99 && (CheckBoxPowerOn.IsChecked == true || CheckBoxPowerOff.IsChecked == true))
            {
                ButtonAccept.IsEnabled = true;
            }
            else
            {
                ButtonAccept.IsEnabled = false;
            }
        }

        /// <summary>
        /// SelectedValue is null while nothing is selected, as after SelectedIndex -1, so that case
        /// changes nothing.
        /// </summary>
        private void ComboBoxFrequency_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (ComboBoxFrequency.SelectedValue != null)
            {
                if (ComboBoxFrequency.SelectedValue.ToString() == "Custom")
                {
                    LabelEvery.IsEnabled = true;
                    LabelWeek.IsEnabled = true;
                    TextBoxWeekNum.IsEnabled = true;
                    GridWeekDayCheckBox.IsEnabled = true;
                }
                else
                {
                    LabelEvery.IsEnabled = false;
                    LabelWeek.IsEnabled = false;
                    TextBoxWeekNum.IsEnabled = false;
                    GridWeekDayCheckBox.IsEnabled = false;
                }
            }
        }

        /// <summary>
        /// Closes the popup, shows the picked day as yyyy/MM/dd and parses that text back, so
        /// _startDate gets midnight as its time.
        /// </summary>
        private void CalendarStartDate_SelectedDatesChanged(object sender, SelectionChangedEventArgs e)
        {
            PopupCalendar.IsOpen = false;
            TextBoxDate.Text = CalendarStartDate.SelectedDate.Value.ToString("yyyy/MM/dd");
            _startDate = DateTime.Parse(TextBoxDate.Text);
        }

        /// <summary>
        /// A typed date is kept when it parses. Otherwise the box is refilled from the last good
        /// _startDate.
        /// </summary>
        private void TextBoxDate_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                _startDate = DateTime.Parse(TextBoxDate.Text);
            }
            catch (FormatException)
            {
                TextBoxDate.Text = _startDate.ToString("yyyy/MM/dd");
            }

        }

        private void ButtonTargetDeviceList_Click(object sender, RoutedEventArgs e)
        {
            // Only displays the list; nothing from it is used here.
            DeviceListDialog dialog = new DeviceListDialog(_info.DeviceList);
            dialog.ShowDialog();
        }
        /// <summary>
        /// The week count is parsed as typed. The handlers above enable this button only when it is
        /// 1 to 99.
        /// </summary>
        private void ButtonAccept_Click(object sender, RoutedEventArgs e)
        {
            _info.IsPowerOnChecked = (bool)CheckBoxPowerOn.IsChecked;
            // Only HH:mm is shown, but the whole DateTime, including its date part, is stored. A
            // cleared time field keeps the stored time.
            _info.PowerOnTime = DateTimeUpDownPowerOn.Value ?? _info.PowerOnTime;
            _info.IsPowerOffChecked = (bool)CheckBoxPowerOff.IsChecked;
            _info.PowerOffTime = DateTimeUpDownPowerOff.Value ?? _info.PowerOffTime;
            // Stores the selected display string, one of the five names.
            _info.Frequency = ComboBoxFrequency.SelectedValue.ToString();
            _info.WeekNum = int.Parse(TextBoxWeekNum.Text);
            _info.IsSundayChecked = (bool)CheckBoxSunday.IsChecked;
            _info.IsMondayChecked = (bool)CheckBoxMonday.IsChecked;
            _info.IsTuesdayChecked = (bool)CheckBoxTuesday.IsChecked;
            _info.IsWednesdayChecked = (bool)CheckBoxWednesday.IsChecked;
            _info.IsThursdayChecked = (bool)CheckBoxThursday.IsChecked;
            _info.IsFridayChecked = (bool)CheckBoxFriday.IsChecked;
            _info.IsSaturdayChecked = (bool)CheckBoxSaturday.IsChecked;
            _info.StartDate = _startDate;

            // Setting DialogResult closes the modal window.
            DialogResult = true;
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            // Nothing is copied back, apart from the "New" rewrite made in the constructor.
            DialogResult = false;
        }
    }

}
