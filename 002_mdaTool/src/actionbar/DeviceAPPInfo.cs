/*
 * Holds one device application's details as a bindable model: setters for ApplicationName,
 * Description, IsNotInstallationing and InstallProgressMessage raise PropertyChanged with the
 * property's name. The other stored properties are plain auto-properties that raise nothing.
 * ApplicationInfomation is computed from the two string fields and raises no notification of its
 * own.
 */
using System;
using System.ComponentModel;
using System.Windows;
using Newtonsoft.Json;

namespace mdaTool.actionbar
{
    public class DeviceAPPInfo : INotifyPropertyChanged
    {
        string _applicationName =string.Empty;
        string _description;
        /// <summary>
        /// Starts true, so a new instance reads as not installing until a caller sets it false.
        /// </summary>
        bool _isNotInstallationing = true;
        string _installProgressMessage;

        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged(String propName)
        {
            // With no subscribers the event is null, so nothing is raised.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }
        public string ApplicationName { get { return _applicationName; } set { _applicationName = value; OnPropertyChanged("ApplicationName"); } }
        public string ApplicationInfomation
        {
            get
            {
                // Falls back to the name when Description is null or empty, e.g. Description ""
                // and name "Maps" gives "Maps".
                return !string.IsNullOrEmpty(_description) ? _description : _applicationName;
            }
        }        
        public string Version { get; set; }

        public string VersionCode { get; set; }
        public string DateModifed { get; set; }

        public string Description { get { return _description; } set { _description = value; OnPropertyChanged("Description"); } }                    
        public string Size { get; set; }
        public string PackageName { get; set; }

        public bool IsNotInstallationing 
        {
            get { return _isNotInstallationing; }
            set { _isNotInstallationing = value; OnPropertyChanged("IsNotInstallationing"); }
        }

        public string InstallProgressMessage 
        {
            get { return _installProgressMessage; }
            set { _installProgressMessage = value; OnPropertyChanged("InstallProgressMessage"); }
        }

        public DeviceAPPInfo()
        {
        }

    }
}
