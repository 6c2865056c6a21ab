/*
 * Collects device errors into a reusable report window and exports them as CSV. Add rejects an
 * entry whose Name, IP and Error all match one already listed, and the bound ObservableCollection
 * shows each new entry at once. Export and Cancel hide the window rather than close it, so the
 * same instance stays in use and, after an export, its list is kept. Only Cancel empties the list
 * and clears the main window's new-error flag.
 */
using Microsoft.Win32;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace mdaTool.pop
{
    /// <summary>
    /// ErrorReport.xaml 的互動邏輯
    /// </summary>
    ///
    public partial class ErrorReport : System.Windows.Window
    {
        public ObservableCollection<ErrorInfo> ErrorList { get; set; }
        public ErrorReport()
        {
            InitializeComponent();
            ErrorList = new ObservableCollection<ErrorInfo>();
            DataContext = this;
        }

        /// <summary>
        /// Returns false for a duplicate without adding it. Model, Input and Time are not compared,
        /// so the same error reported at a later time still counts as a duplicate.
        /// </summary>
        public bool Add(ErrorInfo info)
        {
            foreach(ErrorInfo item in ErrorList)
            {
                if(item.Name == info.Name && item.IP == info.IP && item.Error == info.Error)
                {
                    return false;
                }
            }
            ErrorList.Add(info);
            return true;
        }

        private void ButtonExport_Click(object sender, RoutedEventArgs e)
        {
            SaveFileDialog saveFileDialog = new SaveFileDialog()
            {
                FileName = "ErrorReport.csv",
                DefaultExt = ".csv",
                Filter = "csv file|*.csv"
            };
            if ((bool)saveFileDialog.ShowDialog())
            {
                try
                {
                    using (StreamWriter sw = new StreamWriter(saveFileDialog.FileName))
                    {
                        sw.WriteLine("Name,Model,IP,Input,Error,Time");
                        // A null field becomes an empty quoted field, and the text He said "hi"
                        // becomes "He said ""hi""".
                        Func<string, string> csv = text => "\"" + text?.Replace("\"", "\"\"") + "\"";
                        foreach (var info in ErrorList)
                        {
                            // Every field is wrapped in double quotes, its own quotes doubled, so
                            // a comma or quote in a name or message stays in one field.
                            sw.WriteLine("{0},{1},{2},{3},{4},{5}", csv(info.Name), csv(info.Model), csv(info.IP), csv(info.Input), csv(info.Error), csv(info.Time));
                        }
                    }
                }
                catch (Exception)
                {
                    // Any failure while writing shows this dialog, and the window is still hidden
                    // afterwards.
                    var dialog = new Dialog(CultureHelper.Translate("Export_Fail"), CultureHelper.Translate("Export_fail_please_close_the_export_file"), "OK");
                    dialog.ShowDialog();
                }
                
                // Runs only when a file was chosen; cancelling the save dialog leaves the report
                // open with its list intact.
                Hide();
            }
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            ErrorList.Clear();
            Util.MainWindow.HasNewError = false;
            Hide();
        }
    }

    /// <summary>
    /// One row of the report. Each setter raises PropertyChanged, even when the value is unchanged,
    /// so views bound to the row refresh.
    /// </summary>
    public class ErrorInfo : INotifyPropertyChanged
    {
        private string _name, _model, _ip, _input, _error, _time;
        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                _name = value;
                OnPropertyChanged("Name");
            }
        }
        public string Model
        {
            get
            {
                return _model;
            }
            set
            {
                _model = value;
                OnPropertyChanged("Model");
            }
        }
        public string IP
        {
            get
            {
                return _ip;
            }
            set
            {
                _ip = value;
                OnPropertyChanged("IP");
            }
        }
        public string Input
        {
            get
            {
                return _input;
            }
            set
            {
                _input = value;
                OnPropertyChanged("Input");
            }
        }
        public string Error
        {
            get
            {
                return _error;
            }
            set
            {
                _error = value;
                OnPropertyChanged("Error");
            }
        }
        public string Time
        {
            get
            {
                return _time;
            }
            set
            {
                _time = value;
                OnPropertyChanged("Time");
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string propName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }
    }
}
