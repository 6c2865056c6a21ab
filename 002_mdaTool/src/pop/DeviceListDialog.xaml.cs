/*
 * Shows a read-only list of devices: the title gives the count followed by a translated word, and
 * the body lists each device name on its own line.
 */
using mdaTool.actionbar;
using System;
using System.Collections.Generic;
using System.Windows;

namespace mdaTool.pop
{
    /// <summary>
    /// DeviceListDialog.xaml 的互動邏輯
    /// </summary>
    public partial class DeviceListDialog : Window
    {
        public DeviceListDialog(List<MainWindow.DeviceInformation> DeviceList)
        {
            InitializeComponent();
            DataContext = this;

            string Title = string.Format("{0} {1}", DeviceList.Count, CultureHelper.Translate("DeviceText"));
            string Message = "";
            foreach (MainWindow.DeviceInformation Device in DeviceList)
            {
                // The first name is added without a separator, so names A, B and C come out as
                // three lines with no blank line before or after.
                Message = Message == "" ? Device.Name : Message + "\n" +  Device.Name;
            }

            this.Title = Title;
            TextBlock.Text = Message; 
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
