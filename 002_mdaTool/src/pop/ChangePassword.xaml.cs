/*
 * Lets the user set or replace the stored account password in a dialog. The constructor passes the
 * stored setting to Util.DecodeSaltedHash and keeps the result in _currentPassword. If nothing is
 * stored, it leaves that field empty and disables the current-password box and the remove button.
 * The new and confirm boxes decide when Save is enabled, and saving writes the new entry through
 * Util.EncodeSaltedHash into the application settings, but only after the current entry matches.
 * Removal is handed to the RemovePassword dialog, and this window closes once that dialog returns
 * a true DialogResult.
 */
using System.Windows;

namespace mdaTool.pop
{
    /// <summary>
    /// ChangePassword.xaml 的互動邏輯
    /// </summary>
    public partial class ChangePassword : Window
    {
        /// <summary>
        /// Reference value that the current-password entry is compared with; empty means no
        /// password is stored.
        /// </summary>
        private string _currentPassword = null;

        public ChangePassword()
        {
            InitializeComponent();
            DataContext = this;
            if (Properties.Settings.Default.AccountPassword != string.Empty)
            {
                _currentPassword = Util.DecodeSaltedHash
                                       (
                                        Properties.Settings.Default.AccountPassword,
                                       "LOCAL_PASSWORD_KEY_PLACEHOLDER"
                                       );
                PasswordBoxCurrent.IsEnabled = true;
                ButtonRemovePassword.IsEnabled = true;
            }
            else //_currentPassword為空則無法輸入也無法清除
            {
                _currentPassword = string.Empty;
                PasswordBoxCurrent.IsEnabled = false;
                ButtonRemovePassword.IsEnabled = false;
            }
        }

        /// <summary>
        /// Both the new and confirm boxes use this handler. Save is enabled only when the two hold
        /// the same non-empty text. The mismatch label appears only once both have text, so typing
        /// "ab" in the new box while confirm is still blank keeps the label hidden and Save
        /// disabled.
        /// </summary>
        private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            //檢查新密碼
            bool isMatch = string.Compare(PasswordBoxNew.Password, PasswordBoxConfirm.Password) == 0 ? true : false;
            bool isEmpty = PasswordBoxNew.Password == string.Empty && PasswordBoxConfirm.Password == string.Empty;
            bool isNotEmpty = PasswordBoxNew.Password != string.Empty && PasswordBoxConfirm.Password != string.Empty;

            ButtonSave.IsEnabled = (isMatch == true && isEmpty == false) ? true : false;
            LabelNotMatch.Visibility = isMatch == false && isNotEmpty == true ? Visibility.Visible : Visibility.Hidden;
        }

        private void ButtonRemovePassword_Click(object sender, RoutedEventArgs e)
        {
            RemovePassword removePassword = new RemovePassword(_currentPassword);
            removePassword.ShowDialog();
            if (removePassword.DialogResult == true)
            {
                _currentPassword = string.Empty;
                PasswordBoxCurrent.IsEnabled = false;
                ButtonRemovePassword.IsEnabled = false;
                this.Close();
            }
        }

        private void ButtonSave_Click(object sender, RoutedEventArgs e)
        {
            // With no stored password, the current box is disabled and stays empty, so "" equals
            // the empty _currentPassword and a first password can be saved.
            if (PasswordBoxCurrent.Password == _currentPassword)
            {
                Properties.Settings.Default.AccountPassword = Util.EncodeSaltedHash(
                                                              PasswordBoxNew.Password,
                                                              "LOCAL_PASSWORD_KEY_PLACEHOLDER"
                                                              );
                Properties.Settings.Default.Save();
                this.Close();
            }
            else
            {
                Dialog dialog = new Dialog
                (
                 CultureHelper.Translate("ChangePasswordIncorrectPasswordTitle"),
                 CultureHelper.Translate("ChangePasswordIncorrectPasswordContent")
                );
                dialog.ShowDialog();
            }
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
