/*
 * Removes the account password once the user confirms it. The entry is compared directly with the
 * string the caller passed in. On a match, AccountPassword is cleared and saved, and the dialog
 * returns true.
 */
using mdaTool.Properties;
using System.Windows;

namespace mdaTool.pop
{

    /// <summary>
    /// Interaction logic for RemovePassword.xaml
    /// </summary>
    public partial class RemovePassword : Window
    {

        /// <summary>
        /// Compared with the typed text as it is, without decoding.
        /// </summary>
        private string _password;

        public RemovePassword(string password)
        {
            InitializeComponent();

            this.DataContext = this;

            _password = password;
        }

        private void PasswordBoxRemove_PasswordChanged(object sender, RoutedEventArgs e)
        {
            // Proceed stays disabled while the box is empty, so an empty string can never be
            // submitted.
            this.ButtonProceed.IsEnabled = !(this.PasswordBoxRemove.Password == string.Empty);
        }

        private void ButtonProceed_Click(object sender, RoutedEventArgs e)
        {
            if (this.PasswordBoxRemove.Password == _password)
            {
                Settings.Default.AccountPassword = string.Empty;
                // Save writes the cleared value to disk so the removal survives a restart.
                Settings.Default.Save();

                // Setting DialogResult closes the dialog, and ShowDialog returns true.
                this.DialogResult = true;
            }
            else
            {
                // A mismatch leaves this dialog open so the user can try again.
                Dialog d = new Dialog(CultureHelper.Translate("Title_Incorrect_password"), CultureHelper.Translate("The_current_password_entered_is_not_correct") + ".\n" +
                     CultureHelper.Translate("Please_try_again_and_enter_the_correct_one") + ".", "OK");
                d.ShowDialog();
            }
            
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

    }

}
