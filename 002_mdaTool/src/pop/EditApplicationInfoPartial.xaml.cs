/*
 * Read-only window showing an application's name, description and version, and the devices it is
 * installed on. Every property is computed from the constructor arguments and bound with the
 * window itself as DataContext. Nothing is written back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Xceed.Wpf.Toolkit;
using static mdaTool.actionbar.APPInfoSetting;

namespace mdaTool.pop
{
    /// <summary>
    /// EditApplicationInfoPartial.xaml 的互動邏輯
    /// </summary>
    public partial class EditApplicationInfoPartial : Window, System.ComponentModel.INotifyPropertyChanged
    {
        private readonly APPInfo _aPPInfo;
        private readonly int _total;
        private readonly List<string> _installedDevices;
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged(string propName)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propName));
        }
        public string DisplayAppName
        {
            get
            {
                return _aPPInfo.AppName;
            }
        }
        public string DisplayDescription
        {
            get
            {
                return _aPPInfo.Description;
            }
        }
        public string Version
        {
            get
            {
                return _aPPInfo.Version;
            }
        }
        /// <summary>
        /// Translated summary, such as "&lt;Installed_devices&gt;: 3 (&lt;out_of&gt; 10)" for three
        /// listed devices and a total of 10. The total is shown as passed in, not counted.
        /// </summary>
        public string InstalledCount
        {
            get
            {
                return $"{CultureHelper.Translate("Installed_devices")}: {_installedDevices.Count} ({CultureHelper.Translate("out_of")} {_total})";
            }
        }

        /// <summary>
        /// Joins device names with hyphens turned into underscores, each followed by " , ". For
        /// example, ["A-1", "B"] gives "A_1 , B , ", including the trailing separator, and an empty
        /// list gives an empty string.
        /// </summary>
        public string InstalledDeviceList
        {
            get
            {
                return _installedDevices.Aggregate(string.Empty, (result, device) => result = result + device.Replace('-', '_') + " , ");
            }
        }

        /// <summary>
        /// The installed list is kept by reference, not copied. DataContext is assigned after the
        /// fields are set, so bindings read fully prepared properties.
        /// </summary>
        public EditApplicationInfoPartial(APPInfo aPPInfo, List<string> installedDevices, int total)
        {
            InitializeComponent();
            _total = total;
            _installedDevices = installedDevices;
            _aPPInfo = aPPInfo;
            this.DataContext = this;
        }

        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
