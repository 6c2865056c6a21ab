/*
 * Code-behind for a user control that shows one device's details in two layouts, a big grid and a
 * small grid, and offers buttons to rename the device, edit its description, show its IP details
 * and start a firmware updater. The control is its own data context, so XAML bindings read its
 * visibility and runtime properties. Most text setters write the same value into both layouts,
 * while getters read only the big one. The Type setter drives which rows appear by raising change
 * notifications for every visibility property that depends on it. The button handlers act on the
 * main window's selection only when exactly one device is selected.
 */
using System;
using System.ComponentModel;
using System.Net;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using mdaTool.pop;

namespace mdaTool.actionbar
{
    /// <summary>
    /// ActionBarInfo.xaml 的交互逻辑
    /// </summary>
    public partial class ActionBarInfo : UserControl, INotifyPropertyChanged
    {
        public ActionBarInfo()
        {
            // The data context is set before InitializeComponent so that bindings created while
            // the XAML loads resolve against this control.
            DataContext = this;
            InitializeComponent();
            // Registers a callback with CultureHelper that raises a DeviceRuntime change, so
            // bindings re-read the translated "Hours" suffix whenever the helper invokes it.
            CultureHelper.CultureSubscribe(this, () => OnPropertyChanged("DeviceRuntime"));
        }


        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }


        /// <summary>
        /// Visible only for a projector outside the CN setting: "projector" with IsCN false gives
        /// Visible, and IsCN true gives Collapsed.
        /// </summary>
        public Visibility OnlyShowProjectorInNotCN
        {
            get => (Util.IsCN || Type != "projector") ? Visibility.Collapsed : Visibility.Visible;

       
        }
        public Visibility OnlyShowProjector
        {
            get => Type != "projector" ? Visibility.Collapsed : Visibility.Visible;

        }

        public Visibility OnlyShowForMonitor
        {
            get => !Util.IsMonitor(Type) ? Visibility.Collapsed : Visibility.Visible;

        }

        /// <summary>
        /// Hides rows for both "projector" and "wps", while the row-height property below reacts to
        /// "projector" alone.
        /// </summary>
        public Visibility OnlyNotShowProjector
        {
            get => (Type == "projector" || Type == "wps") ? Visibility.Collapsed : Visibility.Visible;
          
        }

        /// <summary>
        /// Gives a fixed row height of 30 pixels, or 0 for "projector", so that the row takes no
        /// space even if its content still occupies layout.
        /// </summary>
        public GridLength OnlyNotShowProjectorRowHight
        {
            get => Type == "projector" ? new GridLength(0) : new GridLength(30);

        }

        /// <summary>
        /// Uses Hidden rather than Collapsed, so the inactive grid keeps its layout space while the
        /// other is shown.
        /// </summary>
        public void SetBigPage()
        {
            BigGrid.Visibility = Visibility.Visible;
            SmallGrid.Visibility = Visibility.Hidden;
        }

        public void SetSmallPage()
        {
            BigGrid.Visibility = Visibility.Hidden;
            SmallGrid.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Each setter below writes the value to both the big and small controls, and each getter
        /// reads back only the big control's value.
        /// </summary>
        public string DeviceName
        {
            get { return Big_DeviceName.Content.ToString(); }
            set { Big_DeviceName.Content = value; Small_DeviceName.Content = value; }
        }
        public string Description
        {
            get { return Big_Description.Content.ToString(); }
            set { Big_Description.Content = value; Small_Description.Content = value; }
        }
        public string Group
        {
            get { return Big_Group.Content.ToString(); }
            set { Big_Group.Content = value; Small_Group.Content = value; }
        }
        public string Type
        {
            // Null-conditional access returns null when Big_Type or its content is not set yet;
            // the visibility getters then treat the type as neither projector nor wps.
            get { return Big_Type?.Content?.ToString(); }
            set {
                Big_Type.Content = value; 
                Small_Type.Content = value;
                // The visibility properties are computed from Type and have no setters, so these
                // notifications are the only way bindings learn that they changed.
                OnPropertyChanged("OnlyNotShowProjector");
                OnPropertyChanged("OnlyShowProjector");
                OnPropertyChanged("OnlyNotShowProjectorRowHight");
                OnPropertyChanged("OnlyShowProjectorInNotCN");
                OnPropertyChanged("OnlyShowForMonitor");

            }
        }
        public string Model
        {
            get { return Big_Model.Content.ToString(); }
            set { Big_Model.Content = value; Small_Model.Content = value; }
        }
        public string Brand
        {
            get { return Big_Brand.Content.ToString(); }
            set { Big_Brand.Content = value; Small_Brand.Content = value; }
        }
        public string MACAddress
        {
            get { return Big_MACAddress.Content.ToString(); }
            set { Big_MACAddress.Content = value; Small_MACAddress.Content = value; }
        }
        public string IPAddress
        {
            get { return Big_IPAddress.Content.ToString(); }
            set { Big_IPAddress.Content = value; Small_IPAddress.Content = value; }

        }
        /// <summary>
        /// These three read and write Text rather than Content, which suggests text blocks or text
        /// boxes instead of labels.
        /// </summary>
        public string DeviceVersion
        {
            get { return Big_DeviceVersion.Text.ToString(); }
            set { Big_DeviceVersion.Text = value; Small_DeviceVersion.Text = value; }
        }

        public string DeviceID
        {
            get { return Big_DeviceID.Text.ToString(); }
            set { Big_DeviceID.Text = value; Small_DeviceID.Text = value; }
        }
        public string PDP_SN
        {
            get { return Big_SN.Text.ToString(); }
            set { Big_SN.Text = value; Small_SN.Text = value; }
        }

        public string Error
        {
            get { return Big_Error.Content.ToString(); }
            set { Big_Error.Content = value; Small_Error.Content = value; }
        }

        public string Power
        {
            get { return Big_Power.Content.ToString(); }
            set { Big_Power.Content = value; Small_Power.Content = value; }
        }

        public string Source
        {
            get { return Big_Source.Content.ToString(); }
            set { Big_Source.Content = value; Small_Source.Content = value; }
        }

        public string Blank
        {
            get { return Big_Blank.Content.ToString(); }
            set { Big_Blank.Content = value; Small_Blank.Content = value; }
        }
        public string Volume
        {
            get { return Big_Volume.Content.ToString(); }
            set { Big_Volume.Content = value; Small_Volume.Content = value; }
        }
        public string PictureMode
        {
            get { return Big_PictureMode.Content.ToString(); }
            set { Big_PictureMode.Content = value; Small_PictureMode.Content = value; }
        }

        public string LampMode
        {
            get { return Big_LampMode.Content.ToString(); }
            set { Big_LampMode.Content = value; Small_LampMode.Content = value; }
        }
        public string AspectRatio
        {
            get { return Big_AspectRatio.Content.ToString(); }
            set { Big_AspectRatio.Content = value; Small_AspectRatio.Content = value; }
        }
        public string Mute
        {
            get { return Big_Mute.Content.ToString(); }
            set { Big_Mute.Content = value; Small_Mute.Content = value; }
        }


        /// <summary>
        /// Holds the raw runtime value; the unit suffix is added only when the property is read.
        /// </summary>
        private string _deviceRuntime = "";
        public string DeviceRuntime
        {
            // Appends the translated unit on each read, so "12" is shown as "12 Hours" in the
            // current language, while "N/A" is passed through with no suffix.
            get { return (_deviceRuntime!="N/A")?(_deviceRuntime + " " + CultureHelper.Translate("Hours")) : "N/A"; }
            set { _deviceRuntime = value; OnPropertyChanged("DeviceRuntime"); }
        }

        public string KeyLock
        {
            get { return Big_KeyLock.Content.ToString(); }
            set { Big_KeyLock.Content = value; Small_KeyLock.Content = value; }
        }
        public string RemoteLock
        {
            get { return Big_RemoteLock.Content.ToString(); }
            set { Big_RemoteLock.Content = value; Small_RemoteLock.Content = value; }
        }
        public string LightUsage
        {
            get { return Big_LightUsage.Content.ToString(); }
            set { Big_LightUsage.Content = value; Small_LightUsage.Content = value; }
        }
        public string Light2Usage
        {
            get { return Big_Light2Usage.Content.ToString(); }
            set { Big_Light2Usage.Content = value; Small_Light2Usage.Content = value; }
        }
        public string HighAltitude
        {
            get { return Big_HighAltitude.Content.ToString(); }
            set { Big_HighAltitude.Content = value; Small_HighAltitude.Content = value; }
        }
        public string FilterUsage
        {
            get { return Big_FilterUsage.Content.ToString(); }
            set { Big_FilterUsage.Content = value; Small_FilterUsage.Content = value; }
        }

        private void ButtonFirmwareUpgrade_Click(object sender, RoutedEventArgs e)
        {
            // The path is built from the process's current working directory, so the lookup
            // depends on where the app was started from.
            string Exe = System.Environment.CurrentDirectory + @"\external\ZALLAROEasyFWUpdater.exe";
            if (System.IO.File.Exists(Exe))
            {
                // Starts the updater and returns at once without waiting for it to exit.
                System.Diagnostics.Process.Start(Exe);

            }
            else
            {
                Dialog dialog = new Dialog(CultureHelper.Translate("Title_Warning"), CultureHelper.Translate("Please_check_whether_ZALLAROEasyFWUpdaterexe_does_exist_or_not")+"?", "OK");
                dialog.ShowDialog();
            }

        }

        private void ButtonMoreIPInformation_Click(object sender, RoutedEventArgs e)
        {
            // Does nothing unless exactly one device is selected, because the dialog shows a
            // single device's MAC, IP, subnet mask and gateway.
            if (Util.MainWindow.SelectedDeviceList.Count == 1)
            {
                var s = Util.MainWindow.SelectedDevice;
                pop.IPAddressDetailDialog dialog = new pop.IPAddressDetailDialog(CultureHelper.Translate("IP_Address_Details"), s.MacAddress, s.IP, s.SubnetMask, s.DefaultGateway, "OK");
                dialog.ShowDialog();
            }
        }

        private void ButtonRename_Click(object sender, RoutedEventArgs e)
        {
            if (Util.MainWindow.SelectedDeviceList.Count == 1)
            {
                string current_name = Util.MainWindow.SelectedDevice.Name;
                string new_name = "";
                new_name = showRenameDialog(current_name);
                // "MDA_NullString" is the sentinel that the dialog helper returns on cancel, so a
                // cancelled rename leaves the name untouched.
                if (new_name == "MDA_NullString")
                    return;
                // The main window performs the rename, keyed by the current name.
                Util.MainWindow.Rename(current_name, new_name);
            }
        }

        private void ButtonDescription_Click(object sender, RoutedEventArgs e)
        {
            if (Util.MainWindow.SelectedDeviceList.Count == 1)
            {
                var device = Util.MainWindow.SelectedDevice;
                string current_desc = device.Description;
                string new_desc = "";
                // A cancel returns the sentinel and leaves the description unchanged.
                new_desc = showEditDescriptionDialog(current_desc);
                if (new_desc == "MDA_NullString")
                    return;
                // Updates the device object first, then asks the main window to refresh the
                // displayed description, passing the device name with the old and new text.
                device.Description = new_desc;
                Util.MainWindow.UpdateActionBarInfoDescription(device.Name, current_desc, new_desc);
            }
        }

        /// <summary>
        /// The optional text argument pre-fills the box with what the user typed last time, so a
        /// rejected duplicate does not have to be retyped; when it is null, the current name is
        /// shown.
        /// </summary>
        private string showRenameDialog(string name, string text = null)
        {
            string ret = "MDA_NullString";
            pop.Dialog dialog = new pop.Dialog(CultureHelper.Translate("Title_Rename"), CultureHelper.Translate("Please_enter_the_new_name_for") + " " + name, CultureHelper.Translate("BtnRename"), CultureHelper.Translate("BtnCancel"),true);
            dialog.TextBox.Text = (text == null ? name : text);
            dialog.ShowDialog();
            // DialogResult is a nullable bool, so comparing to true treats both false and null
            // (window closed) as a cancel.
            if (dialog.DialogResult == true)
            {
                // Checks the entered name against existing names of the "leaf" kind; a match shows
                // a warning and then prompts again.
                if (Util.MainWindow.CheckDuplicatedName(dialog.TextBox.Text, "leaf"))
                {
                    pop.Dialog dialogDuplicateName = new pop.Dialog(CultureHelper.Translate("Title_Duplicated_Name"), CultureHelper.Translate("The_entered_name_is_already_in_use_Please_use_a_different_one_instead"), "OK");
                    dialogDuplicateName.ShowDialog();
                    // Each duplicate entry adds one level of recursion, and the result of the
                    // innermost accepted or cancelled prompt is passed back unchanged.
                    ret = showRenameDialog(name, dialog.TextBox.Text);
                }
                else
                {
                    ret = dialog.TextBox.Text;
                }
            }

            return ret;
        }

        /// <summary>
        /// Works like the rename prompt but without a duplicate check, so any confirmed text,
        /// including an empty string, is accepted.
        /// </summary>
        private string showEditDescriptionDialog(string description, string text = null)
        {
            string ret = "MDA_NullString";
            // The prompt shows the current description.
            pop.Dialog dialog = new pop.Dialog(CultureHelper.Translate("Edit_Description"), CultureHelper.Translate("Please_enter_the_new_description_for") + description, CultureHelper.Translate("Edit"), CultureHelper.Translate("BtnCancel"), true);
            dialog.TextBox.Text = (text == null ? description : text);
            dialog.ShowDialog();
            if (dialog.DialogResult == true)
            {
                // Only a confirmed dialog replaces the sentinel with the entered text.
                ret = dialog.TextBox.Text;
            }

            return ret;
        }
    }
}
