/*
 * Handles the startup password prompt. A correct entry creates, stores and shows the main window,
 * then closes this dialog. A wrong entry shows an error label, which is hidden again as soon as
 * the password text changes. Cancel ends the application, and the forgot-password link shows the
 * stored AccountPassword value.
 */
using mdaTool.Properties;
using System.Windows;
using System.Windows.Controls;

namespace mdaTool.pop
{
    /// <summary>
    /// Interaction logic for LoginDialog.xaml
    /// </summary>
    public partial class LoginDialog : Window
    {

        public LoginDialog()
        {
            InitializeComponent();
            // Binding to itself lets the XAML bind to this window's own members.
            this.DataContext = this;
        }

        private void PasswordBoxLogin_PasswordChanged(object sender, RoutedEventArgs e)
        {
            this.LabelIncorrect.Visibility = Visibility.Hidden;
        }

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            Settings settings = Settings.Default;

            string question = CultureHelper.Translate("Please_call_the_customer_care_and_provide_the_encoded_information_below_for_a_password_unlock") + ".";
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
                // The new window is kept in Util.MainWindow and gets its notify icon before it is
                // shown.
                Util.MainWindow = new MainWindow();
                Util.MainWindow.InitNotifyIcon();
                Util.MainWindow.Show();
                this.Close();
            }
            else
            {
                this.LabelIncorrect.Visibility = Visibility.Visible;
            }
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            // Cancelling here shuts down the whole application, not just this dialog.
            Application.Current.Shutdown();
        }

    }

}
