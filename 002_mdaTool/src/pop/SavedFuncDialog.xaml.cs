/*
 * Shows one saved command entry and lets the user send, edit or reset it. The first two
 * constructors open a read-only send view. The third opens straight into the edit view with
 * command and port text from the caller. SetSendDialog and SetEditDialog swap labels for text
 * boxes and Send for Save. Edits stay in the text boxes until Save copies them into the SavedFunc
 * that was passed in, which is the caller's own object. Tag records which button closed the
 * window: "Send", "Save" or "Cancel", or "" when it is closed any other way.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace mdaTool.pop
{
    /// <summary>
    /// Interaction logic for SavedFuncDialog.xaml
    /// </summary>
    public partial class SavedFuncDialog : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Only the two-argument constructor sets this. For IsZallaRo entries, any value other than
        /// "projector" opens DirectCommandHelpDS instead of DirectCommandHelp.
        /// </summary>
        private string _type = "projector";
        /// <summary>
        /// The entry being shown. Save writes into this same object, and no other method changes
        /// it.
        /// </summary>
        private SavedFunc _func;
        /// <summary>
        /// Backing field for MenuButtonVisibility.
        /// </summary>
        private Visibility _menuButtonVisibility;


        /// <summary>
        /// Opens in send view with the entry's own command and port.
        /// </summary>
        public SavedFuncDialog(SavedFunc func)
        {
            InitializeComponent();
            // Bindings in the XAML resolve against this window, which is how MenuButtonVisibility
            // reaches the menu button.
            this.DataContext = this;
            // Starts empty, so a window closed without Send, Save or Cancel can be told apart.
            this.Tag = "";

            _func = func;
            LabelNameContent.Content = func.Name;
            LabelPortContent.Content = func.Port;
            TextBoxName.Text = func.Name;
            TextBoxCommand.Text = func.Command;
            TextBoxPort.Text = func.Port.ToString();
            // IsZallaRo entries hide the port row, and their port is never validated.
            StackPanelPort.Visibility = (func.IsZallaRo == true) ? Visibility.Collapsed : Visibility.Visible;
            SetSendDialog();
        }

        /// <summary>
        /// Same as the one-argument constructor, but also sets _type, so the help button can choose
        /// the help window for the device kind.
        /// </summary>
        public SavedFuncDialog(SavedFunc func, string deviceType)
        {
            InitializeComponent();
            this.DataContext = this;
            this.Tag = "";

            _type = deviceType;
            _func = func;
            LabelNameContent.Content = func.Name;
            LabelPortContent.Content = func.Port;
            TextBoxName.Text = func.Name;
            TextBoxCommand.Text = func.Command;
            TextBoxPort.Text = func.Port.ToString();
            StackPanelPort.Visibility = (func.IsZallaRo == true) ? Visibility.Collapsed : Visibility.Visible;
            SetSendDialog();
        }

        /// <summary>
        /// Opens in edit view. The name and port labels still show the stored values, while the
        /// command and port boxes get the given strings, which may differ from the entry.
        /// </summary>
        public SavedFuncDialog(SavedFunc func, string command, string port)
        {
            InitializeComponent();
            this.DataContext = this;
            this.Tag = "";

            _func = func;
            LabelNameContent.Content = func.Name;
            LabelPortContent.Content = func.Port;
            TextBoxName.Text = func.Name;
            TextBoxCommand.Text = command;
            TextBoxPort.Text = port;
            StackPanelPort.Visibility = (func.IsZallaRo == true) ? Visibility.Collapsed : Visibility.Visible;
            SetEditDialog();
        }

        private void MenuEdit_Click(object sender, RoutedEventArgs e)
        {
            SetEditDialog();
        }

        /// <summary>
        /// Reset only refills the boxes and switches to edit view. The entry itself changes only if
        /// Save follows. The check below reads the stored entry, not the text boxes.
        /// </summary>
        private void MenuReset_Click(object sender, RoutedEventArgs e)
        {
            // Confirmation is asked only when something differs from the reset state. That means a
            // non-empty command, or a port other than 4352 on a non-IsZallaRo entry.
            if (_func.Command != "" || (!_func.IsZallaRo && _func.Port != 4352))
            {
                string message = CultureHelper.Translate("Data_lost_Text1") + " \"" + _func.Name + "\".\n\n" + CultureHelper.Translate("Would_you_like_to_proceed") + "?";

                Dialog dialog = new Dialog(CultureHelper.Translate("Title_Data_lost"), message, CultureHelper.Translate("BtnYes"), CultureHelper.Translate("BtnCancel"), false);
                dialog.ShowDialog();
                if (dialog.DialogResult == true)
                {
                    TextBoxCommand.Text = "";
                    TextBoxPort.Text = 4352.ToString();
                }
                else
                {
                    // Cancelling the confirmation leaves the view and the boxes untouched.
                    return;
                }
            }
            SetEditDialog();
            // The default name comes from FuncNum, for example FuncNum 3 gives "Saved Func. 3".
            TextBoxName.Text = "Saved Func. " + _func.FuncNum;
        }

        /// <summary>
        /// Sets whether Save is enabled from the current box contents. For entries that are not
        /// IsZallaRo, it also colours the command and port boxes red when their text fails the
        /// check.
        /// </summary>
        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // IsZallaRo entries need only a name. Command and port are not checked.
            if (_func.IsZallaRo)
            {
                ButtonSave.IsEnabled = TextBoxName.Text != "";
                return;
            }

            // Colour only; whether Save is enabled is decided separately below.
            TextBoxCommand.Foreground = ((Util.IsHexFormat(TextBoxCommand.Text)) ? Brushes.Black : Brushes.Red);
            TextBoxPort.Foreground = ((Util.IsValidPort(TextBoxPort.Text)) ? Brushes.Black : Brushes.Red);

            // All three must pass, for example an empty name disables Save even when the command
            // and port are valid.
            if (TextBoxName.Text != "" && (Util.IsHexFormat(TextBoxCommand.Text)) && (Util.IsValidPort(TextBoxPort.Text)))
            {
                ButtonSave.IsEnabled = true;
            }
            else
            {
                ButtonSave.IsEnabled = false;
            }
        }

        /// <summary>
        /// IsZallaRo entries get one of two help windows, chosen by _type. Other entries always get
        /// DirectCommandHelpNonZallaRo.
        /// </summary>
        private void ButtonHelp_Click(object sender, RoutedEventArgs e)
        {
            if (_func.IsZallaRo == true)
            {
                if (_type == "projector")
                {
                    DirectCommandHelp dialog = new DirectCommandHelp();
                    dialog.ShowDialog();
                }
                else
                {
                    DirectCommandHelpDS dialog = new DirectCommandHelpDS();
                    dialog.ShowDialog();
                }
            }
            else
            {
                DirectCommandHelpNonZallaRo dialog = new DirectCommandHelpNonZallaRo();
                dialog.ShowDialog();
            }
        }

        /// <summary>
        /// Send changes nothing in the entry; it only marks Tag and closes.
        /// </summary>
        private void ButtonSend_Click(object sender, RoutedEventArgs e)
        {
            this.Tag = "Send";
            Close();
        }

        private void ButtonSave_Click(object sender, RoutedEventArgs e)
        {
            this.Tag = "Save";
            // Name and command are copied exactly as typed.
            _func.Name = TextBoxName.Text;
            _func.Command = TextBoxCommand.Text;
            // For non-IsZallaRo entries Save is only enabled with a valid port. If the text does
            // not parse, the previous port is kept.
            if(int.TryParse(TextBoxPort.Text, out int newPort))
            {
                _func.Port = newPort;
            }
            Close();
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {

            this.Tag = "Cancel";
            Close();
        }

        /// <summary>
        /// Read-only view: labels show the name and port, the command box cannot be edited, only
        /// Send is offered, and the menu button is shown.
        /// </summary>
        private void SetSendDialog()
        {
            Title = _func.Name;
            MenuButtonVisibility = Visibility.Visible;
            LabelNameContent.Visibility = Visibility.Visible;
            LabelPortContent.Visibility = Visibility.Visible;
            TextBoxName.Visibility = Visibility.Collapsed;
            TextBoxPort.Visibility = Visibility.Collapsed;
            TextBoxCommand.IsReadOnly = true;
            ButtonSend.Visibility = Visibility.Visible;
            ButtonSave.Visibility = Visibility.Collapsed;
            ButtonHelp.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Edit view, the reverse of SetSendDialog: text boxes, Save and Help are shown and the
        /// menu button is hidden. The title is the translated "MenuEdit" text followed by the name
        /// as it was when the view was set.
        /// </summary>
        private void SetEditDialog()
        {
            Title = CultureHelper.Translate("MenuEdit") + " " + _func.Name;
            MenuButtonVisibility = Visibility.Collapsed;
            LabelNameContent.Visibility = Visibility.Collapsed;
            LabelPortContent.Visibility = Visibility.Collapsed;
            TextBoxName.Visibility = Visibility.Visible;
            TextBoxPort.Visibility = Visibility.Visible;
            TextBoxCommand.IsReadOnly = false;
            ButtonSend.Visibility = Visibility.Collapsed;
            ButtonSave.Visibility = Visibility.Visible;
            ButtonHelp.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Raises PropertyChanged on every set, even when the value is unchanged, so the bound menu
        /// button follows it.
        /// </summary>
        public Visibility MenuButtonVisibility
        {
            get
            {
                return _menuButtonVisibility;
            }
            set
            {
                _menuButtonVisibility = value;
                OnPropertyChanged("MenuButtonVisibility");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Does nothing while no handler is attached.
        /// </summary>
        private void OnPropertyChanged(string propName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }
    }
}
