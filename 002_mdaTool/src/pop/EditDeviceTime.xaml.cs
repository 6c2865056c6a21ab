/*
 * Edits the clock value held by one ActionBarDailySchedule. The constructor parses the schedule's
 * DeviceTime into the calendar and the time picker. Saving joins the date text with a 24-hour
 * time, writes it back to DeviceTime, and closes with a true DialogResult so the caller can tell a
 * save from a cancel. A mouse-up hook on the calendar releases its mouse capture so the modal
 * dialog's other controls respond.
 */
using mdaTool.actionbar;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace mdaTool.pop
{
    /// <summary>
    /// EditDeviceTime.xaml 的互動邏輯
    /// </summary>
    public partial class EditDeviceTime : Window
    {
        /// <summary>
        /// Get-only, so only the overload that takes a schedule sets it; saving writes into it.
        /// </summary>
        private ActionBarDailySchedule Schedule { get; }

        public EditDeviceTime()
        {
            InitializeComponent();
            DataContext = this;
        }

        public EditDeviceTime(ActionBarDailySchedule schedule)
        {
            InitializeComponent();
            DataContext = this;

            Schedule = schedule;

            LabelDeviceName.Content = schedule.DeviceName;

            var dateString = schedule.DeviceTime;
            // DateTime.Parse uses the current culture. If the device clock is unknown ("n/a"),
            // the dialog starts from the PC clock.
            var dateTime = dateString != "n/a" ? DateTime.Parse(dateString) : DateTime.Now;

            CalendarOnDevice.DisplayDate = dateTime;
            // The selected date drops the time part, since the calendar works in whole days and
            // the time goes to the picker.
            CalendarOnDevice.SelectedDates.Add(new DateTime(dateTime.Year, dateTime.Month, dateTime.Day));
            TextBoxTimeOnDevice.Value = dateTime;
        }

        private void ButtonSave_Click(object sender, RoutedEventArgs e)
        {
            var dateOnDevice = TextBoxDate.Text;
            // Converts the picker text to 24-hour form, for example "2:05 PM" becomes "14:05".
            var timeOnDevice = DateTime.Parse(TextBoxTimeOnDevice.Text).ToString("HH:mm");

            Schedule.DeviceTime = dateOnDevice + " " + timeOnDevice;

            DialogResult = true;
            Close();
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        // 解決點選年月資訊時畫面錯誤問題
        // https://forums.wpf.tutorials.com/t/calendar-controls-in-modal-dialog-popup-are-broken/728/4 
        // https://stackoverflow.com/questions/5377103/wpf-calendar-in-modal-dialog-window-broken
        private void CalendarOnDevice_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            base.OnPreviewMouseUp(e);
            // After a click, the calendar can keep the mouse captured, which swallows the first
            // click on any other control; releasing the capture here avoids that.
            if (Mouse.Captured is Calendar || Mouse.Captured is CalendarItem)
            {
                Mouse.Capture(null);
            }
        }
    }
}
