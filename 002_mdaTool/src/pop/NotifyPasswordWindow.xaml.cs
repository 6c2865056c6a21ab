/*
 * Asks for the password again before restoring a MainWindow given by the caller. A match calls
 * ShowMainWindow on that window. Success and Cancel both clear the box and hide the window instead
 * of closing it, so the same instance can be shown again and always starts empty.
 */
using mdaTool.Properties;
using System.Windows;

namespace mdaTool.pop
{
    /// <summary>
    /// Interaction logic for NotifyPasswordWindow.xaml
    /// </summary>
    public partial class NotifyPasswordWindow : Window
    {

        /// <summary>
        /// Set once in the constructor and used only after a successful check.
        /// </summary>
        private MainWindow main;

        public NotifyPasswordWindow(MainWindow w)
        {
            InitializeComponent();

            this.main = w;
        }

        private void PasswordBoxLogin_PasswordChanged(object sender, RoutedEventArgs e)
        {
            this.LabelIncorrect.Visibility = Visibility.Hidden;
        }

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            Settings settings = Settings.Default;

            string question = CultureHelper.Translate("Please_call_the_customer_care_and_provide_the_encoded_information_below_for_a_password_unlock") + ".";
            // The link shows the stored setting as it is, not decoded.
            string answer = settings.AccountPassword;

            Dialog d = new Dialog(true, CultureHelper.Translate("Forget_Password"), question, answer, "OK");

            d.ShowDialog();
        }

        private void ButtonLogin_Click(object sender, RoutedEventArgs e)
        {
            Settings settings = Settings.Default;

            // Check for password.

            if (this.PasswordBoxLogin.Password == Util.DecodeSaltedHash(settings.AccountPassword, "LOCAL_PASSWORD_KEY_PLACEHOLDER"))
            {
                main.ShowMainWindow();
                // Clearing before Hide keeps the old password out of the box the next time the
                // window opens.
                PasswordBoxLogin.Password = "";
                Hide();
            }
            else
                this.LabelIncorrect.Visibility = Visibility.Visible;
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            PasswordBoxLogin.Password = "";
            Hide();
        }
    }

}
