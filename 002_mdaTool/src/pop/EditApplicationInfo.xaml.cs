/*
 * Dialog window that shows an application's name, description and version, and lets the user edit
 * the name and description. The window binds to itself. The Display properties read straight from
 * the passed APPInfo, while edits go into separate Edit fields. Those fields are copied back into
 * that APPInfo only on Save, after a duplicate-name check against the supplied name list. IsEdit
 * switches between viewing and editing, and a from value of "menu" opens the window directly in
 * edit mode and makes Cancel close it.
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
    /// EditApplicationInfo.xaml 的互動邏輯
    /// </summary>
    public partial class EditApplicationInfo : Window, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Backing field for IsEdit, which is true while the user is editing rather than viewing.
        /// </summary>
        private bool isEdit;
        /// <summary>
        /// Save writes the edited name and description into this object.
        /// </summary>
        private readonly APPInfo _aPPInfo;
        /// <summary>
        /// These are working copies edited by the user. They are refilled from _aPPInfo each time
        /// editing starts, so abandoned edits never reach _aPPInfo.
        /// </summary>
        private string _editAppName;
        private string _editDescription;
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged(string propName)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propName));
        }

        public bool IsEdit
        {
            get
            {
                return this.isEdit;
            }
            set
            {
                this.isEdit = value;
                this.OnPropertyChanged("IsEdit");
            }
        }

        /// <summary>
        /// Reads the stored name, not the edited one, so it keeps showing the saved value while
        /// editing is under way.
        /// </summary>
        public string DisplayAppName
        {
            get
            {
                return _aPPInfo.AppName;
            }
        }

        public string EditAppName
        {
            get
            {
                return _editAppName;
            }
            set
            {
                _editAppName = value;
                OnPropertyChanged("EditAppName");
            }
        }

        public string DisplayDescription
        {
            get
            {
                return _aPPInfo.Description;
            }
        }

        public string EditDescription
        {
            get
            {
                return _editDescription;
            }
            set
            {
                _editDescription = value;
                OnPropertyChanged("EditDescription");
            }
        }

        /// <summary>
        /// Unlike name and description, Version writes straight into _aPPInfo with no Save step.
        /// </summary>
        public string Version
        {
            get
            {
                return _aPPInfo.Version;
            }
            set
            {
                _aPPInfo.Version = value;
                OnPropertyChanged("Version");
            }
        }

        /// <summary>
        /// Names already in use, checked by Save. It stays empty with the two-argument constructor,
        /// so no name is ever rejected as a duplicate there.
        /// </summary>
        List<string> nameList = new List<string>();
        /// <summary>
        /// Records where the window was opened from. "menu" opens it in edit mode and makes Cancel
        /// close it, and any other value, including the default "button", starts in view mode.
        /// </summary>
        private string from = "button";

        /// <summary>
        /// Leaves the Edit fields null and IsEdit false, so the window starts in view mode until
        /// Edit is pressed.
        /// </summary>
        public EditApplicationInfo(APPInfo aPPInfo, List<string> appNameList)
        {
            _aPPInfo = aPPInfo;
            InitializeComponent();
            this.DataContext = this;
            nameList = appNameList;
        }

        public EditApplicationInfo(APPInfo aPPInfo, string from)
        {
            _aPPInfo = aPPInfo;
            InitializeComponent();
            this.DataContext = this;
            this.from = from;
            EditAppName = DisplayAppName;
            EditDescription = DisplayDescription;
            IsEdit = from == "menu" ? true : false;
        }

        /// <summary>
        /// Same as the two-argument constructor, but also takes the names used by the duplicate
        /// check.
        /// </summary>
        public EditApplicationInfo(APPInfo aPPInfo, string from, List<string> appNameList)
        {
            _aPPInfo = aPPInfo;
            InitializeComponent();
            this.DataContext = this;
            this.from = from;
            EditAppName = DisplayAppName;
            EditDescription = DisplayDescription;
            IsEdit = from == "menu" ? true : false;
            nameList = appNameList;
        }

        private void EditBtn_Click(object sender, RoutedEventArgs e)
        {
            // Reload the working copies so that edits from an earlier cancelled session are
            // discarded.
            EditAppName = DisplayAppName;
            EditDescription = DisplayDescription;


            IsEdit = true;
        }

        private void CancelBtn_Click(object sender, RoutedEventArgs e)
        {
            // When opened from the menu there is no view mode to return to, so Cancel closes the
            // window instead.
            if (from == "menu")
            {
                from = "button";
                this.Close();
                return;
            }

            IsEdit = false;
        }

        private void SaveBtn_Click(object sender, RoutedEventArgs e)
        {
            // The duplicate check runs only when the name changed, so saving an unchanged name is
            // allowed. For example, renaming "A" to "B" while "B" is listed is rejected, and the
            // window stays open in edit mode.
            if (_aPPInfo.AppName != EditAppName && nameList.Contains(EditAppName))
            {
                Dialog f = new Dialog(CultureHelper.Translate("Title_Duplicated_Name"), CultureHelper.Translate("Duplicated_Name_Message"), "OK");
                f.ShowDialog();
                return;
            }
            _aPPInfo.AppName = EditAppName;
            _aPPInfo.Description = EditDescription;
            // Setting DialogResult closes a window shown with ShowDialog and reports success to
            // the caller.
            DialogResult = true;
        }



        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void EditAppNameBox_KeyUp(object sender, RoutedEventArgs e)
        {
            // Save is enabled only while the name box is non-empty, and a name made only of spaces
            // still counts as non-empty.
            if (EditAppNameBox.Text == "")
                SaveBtn.IsEnabled = false;
            else
                SaveBtn.IsEnabled = true;
        }
    }
}
