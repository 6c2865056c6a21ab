/*
 * Lets the user edit e-mail alert settings: the receiver list, which error kinds trigger mail, and
 * the SMTP account used to send. The constructor fills the controls from
 * Properties.Settings.Default. The text and password handlers keep the test button enabled only
 * while the fields are complete. The test button sends one asynchronous message to the sender
 * address, and SendCompletedCallback shows the outcome. Save writes everything back to the
 * settings, and the static CheckError and two-argument sendEmailToReceivers read only those saved
 * settings, so other code can decide on and send an alert without opening the window.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Net;
using System.Text;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Controls;
using System.Net.Mail;
using System.Text.RegularExpressions;
using mdaTool.pop;

namespace mdaTool
{
    /// <summary>
    /// EmailAlert.xaml 的交互逻辑
    /// </summary>
    public partial class EmailAlert : Window
    {
        /// <summary>
        /// Holds the receivers being edited; the stored settings change only when SaveEmailSettings
        /// copies this list back.
        /// </summary>
        public ObservableCollection<EmailReceiver> People { get; set; }

        /// <summary>
        /// The collection is created before loading so loadEmailRecivers has a target, and
        /// DataContext is the window itself so XAML bindings resolve against People.
        /// </summary>
        public EmailAlert()
        {
            InitializeComponent();
            People = new ObservableCollection<EmailReceiver>();
            this.DataContext = this;
            loadEmailRecivers();
            loadEmailSettings();
        }

        private void loadEmailRecivers()
        {
            // A receivers setting that was never stored may be null, so it is replaced by an empty
            // collection before the loop.
            if (Properties.Settings.Default.Receivers == null)
            {
                Properties.Settings.Default.Receivers = new StringCollection();
            }
             
           // Saved addresses are added in stored order, one EmailReceiver each.
           foreach (var receiver in Properties.Settings.Default.Receivers)
            {
                EmailReceiver record = new EmailReceiver();
                record.eMailAddress = receiver;
                People.Add(record);
            }
          
            //events settings
            CB_SystemError.IsChecked = Properties.Settings.Default.SystemError;
            // The four event checkboxes mirror the flags that CheckError reads.
            CB_LampError.IsChecked = Properties.Settings.Default.LampError;
            CB_FanError.IsChecked = Properties.Settings.Default.FanError;
            CB_TempError.IsChecked = Properties.Settings.Default.TemperatureError;
        }

        //delete item from the list of receivers
        private void Button_Click_Delete(object sender, RoutedEventArgs e)
        {
            // The button sits inside a receiver row, so its DataContext is the EmailReceiver that
            // row shows.
            Button b = (Button)sender;
            People.Remove((EmailReceiver)b.DataContext);                               
        }

        private void Button_AddReceiver_Click(object sender, RoutedEventArgs e)
        {
            //add to receiver list
            EmailReceiver receiver = new EmailReceiver();
            receiver.eMailAddress = TB_EmailAddress.Text.ToString();
            
            //remove if exist
            int existedReceiver = existedEmailReceiversIndex(receiver.eMailAddress);
            if(existedReceiver >= 0)
            {
                People.RemoveAt(existedReceiver);
            }

            //add
            People.Add(receiver);

            TB_EmailAddress.Clear();
        }

        //Email setting settings
        private void loadEmailSettings()
        {
            CB_EmailServer.Items.Add("Gmail (Secure Login, recommanded)");
            CB_EmailServer.Items.Add("Yahoo");
            CB_EmailServer.Items.Add("Outlook");
            CB_EmailServer.Items.Add("QQ");
            CB_EmailServer.Items.Add("Custom");

            // An empty stored server name means the settings were never saved, so the recommended
            // preset is used with its server, port 587 and timeout 30.
            if (Properties.Settings.Default.EMailServer != "")
            {
                CB_EmailServer.SelectedItem = Properties.Settings.Default.EMailServer;
                // The server and port boxes are filled after the selection is set, so the stored
                // values are what remain in them.
                TB_STMPServer.Text = Properties.Settings.Default.STMPServer;
                TB_STMPPort.Text = Properties.Settings.Default.STMPPort;
                TB_Timeout.Text = Properties.Settings.Default.TimeOut;
            }
            else
            {
                CB_EmailServer.SelectedItem = "Gmail (Secure Login, recommanded)";
                TB_STMPServer.Text = "smtp.gmail.com";
                TB_STMPPort.Text = "587";
                TB_Timeout.Text = "30";
            }

            TB_FromEmailAddress.Text = Properties.Settings.Default.FromEmailAddress;

            chkEnable.IsChecked = Properties.Settings.Default.NeedAuthentication;
            // The grid's enabled state is set directly from the restored checkbox value.
            Grid_SMTPAuthencation.IsEnabled = (bool)chkEnable.IsChecked;

            TB_Username.Text = Properties.Settings.Default.Username;


            CB_SecureConnection.IsChecked = Properties.Settings.Default.SecureConnection;

            // The stored password is passed through Util.DecodeSaltedHash with the same constant
            // that SaveEmailSettings encodes with; an empty stored value leaves the box empty.
            if (Properties.Settings.Default.Password != "")
            {
                TB_Password.Password = Util.DecodeSaltedHash(Properties.Settings.Default.Password, "SALT_PLACEHOLDER");
            }
            TB_Password.PasswordChar = '*';

            // The test button starts enabled only when isReadyForEmailSetting accepts the loaded
            // values.
            if(isReadyForEmailSetting())
            {
                Button_EMailSettingTest.IsEnabled = true;
            }
            else
            {
                Button_EMailSettingTest.IsEnabled = false;
            }
            


        }

        private void clearEmailSettingsDialog()
        {
            Dialog d = new Dialog(CultureHelper.Translate("Title_Data_lost"), CultureHelper.Translate("Current_outbound_Email_settings_will_be_removed") + ". \n" + CultureHelper.Translate("Would_you_like_to_proceed") + "?", CultureHelper.Translate("BtnYes"), CultureHelper.Translate("BtnCancel"), false);
            // The fields are cleared only when the user confirms; cancelling keeps them.
            if (d.ShowDialog() == true)
            {
                clearEmailSettings();
            }
        }

        /// <summary>
        /// Resets the form to the recommended preset's defaults. Authentication, secure connection,
        /// receivers and the event checkboxes are left untouched, and nothing is written to
        /// settings until Save.
        /// </summary>
        private void clearEmailSettings()
        {
            CB_EmailServer.SelectedItem = "Gmail (Secure Login, recommanded)";
            TB_FromEmailAddress.Text = "";
            TB_STMPServer.Text = "smtp.gmail.com";
            TB_STMPPort.Text = "587";
            TB_Timeout.Text = "30";
            TB_Username.Text = "";
            TB_Password.Clear();
        }

        /// <summary>
        /// Ends a test. It hides the progress image and shows the result text, black on success or
        /// red with the extra result button on failure. It then re-enables the test and reset
        /// buttons that Button_EMailSettingTest_Click disabled.
        /// </summary>
        private void showSentTestResult(bool b)
        {
            EmailTestRefreshImage.Visibility = Visibility.Hidden;
            LB_EMailSettingTestResult.Visibility = Visibility.Visible;
            if(b)
            {
                LB_EMailSettingTestResult.Content = CultureHelper.Translate("Email_setting_test_success");
                LB_EMailSettingTestResult.Foreground = Brushes.Black;
            }
            else
            {
                LB_EMailSettingTestResult.Content = CultureHelper.Translate("Email_setting_test_fail");
                LB_EMailSettingTestResult.Foreground = Brushes.Red;
                Button_EMailSettingTestResult.Visibility = Visibility.Visible;
            }
            Button_EMailSettingTest.IsEnabled = true;
            Button_EMailSettingReset.IsEnabled = true;
        }

        /// <summary>
        /// Runs when SendAsync finishes. A cancelled send or a non-null Error counts as failure and
        /// stops before the success message.
        /// </summary>
        private void SendCompletedCallback(object sender, AsyncCompletedEventArgs e)
        {
            EmailTestRefreshImage.Visibility = Visibility.Hidden;
            // Get the unique identifier for this asynchronous operation.
            String token = (string)e.UserState;

            if (e.Cancelled)
            {
                Console.WriteLine("[{0}] Send canceled.", token);
                showSentTestResult(false);
                return;
            }
            if (e.Error != null)
            {

                Console.WriteLine("[{0}] {1}", token, e.Error.ToString());
                showSentTestResult(false);
                return;
            }

            Console.WriteLine("Message sent.");
            showSentTestResult(true);
        }

        /// <summary>
        /// Sets the subject, UTF-8 encodings, plain text and normal priority, then starts an
        /// asynchronous send. True means the send was started, not that it was delivered; delivery
        /// is reported to the SendCompleted handlers. False means SendAsync threw an SmtpException
        /// or InvalidOperationException, and both objects are disposed at once.
        /// </summary>
        public static bool SendEmail(MailMessage mail, SmtpClient smtp, string subject = "Hello")
        {            
            try
            {
                mail.Subject = subject;    //邮件的标题，里面可以包含中文
                mail.SubjectEncoding = Encoding.UTF8;   //标题编码，设置为UTF8就可以在标题中写中文了。

                mail.BodyEncoding = Encoding.UTF8;      //内容编码
                mail.IsBodyHtml = false;         //设置为纯文本格式
                mail.Priority = MailPriority.Normal;    //发送优先级

                // Set the method that is called back when the send operation ends.
                smtp.SendCompleted += (sender, e) => { mail.Dispose(); smtp.Dispose(); };
                // The string is the UserState that SendCompletedCallback reads as its token.
                smtp.SendAsync(mail, "MDA");
                return true;

            }
            catch (Exception e1) when (e1 is SmtpException || e1 is InvalidOperationException)
            {
                string sendError = "Mail cannot be sent because of the server problem:";
                sendError += e1.Message;
                Console.WriteLine("[{0}] ", sendError);
                mail.Dispose();
                smtp.Dispose();
                return false;

            }
        }


        /// <summary>
        /// Send a test email to the sender address 
        /// </summary>
        private void sendEmailToReceivers()
        {           
            //initialize
            String msgBody = "Hello, I'm just writing this to say Hi!\n[DMS Local] status is ok \nTry to tell you this GOOOOOOOOD news\n";
            // With authentication unchecked, the credential is built from empty strings.
            string email = chkEnable.IsChecked == true ? TB_Username.Text : "";
            string password = chkEnable.IsChecked == true ? TB_Password.Password : "";

            // A missing sender, server or port fails the test at once, without building a message.
            if(TB_FromEmailAddress.Text == "" || TB_STMPServer.Text == "" || TB_STMPPort.Text.ToString() == "")
            {
                showSentTestResult(false);
                return;
            }


            //send email setup
            MailMessage mail = new MailMessage();
            

            // The display name is fixed; only the address comes from the form, and an invalid one
            // makes the MailAddress constructor throw.
            mail.From = new MailAddress(TB_FromEmailAddress.Text, "DMS Local send a mail to you!", Encoding.UTF8);

            
            // The test message goes to the sender address itself, not to the receiver list.
            mail.To.Add(TB_FromEmailAddress.Text);
                      
            mail.Body = msgBody;

            //sending
            SmtpClient smtp = new SmtpClient(TB_STMPServer.Text, int.Parse(TB_STMPPort.Text.ToString()));
            smtp.UseDefaultCredentials = false;
            smtp.Timeout = int.Parse(TB_Timeout.Text.ToString());
            smtp.EnableSsl = (bool)CB_SecureConnection.IsChecked;//開啟安全验证
            smtp.DeliveryMethod = SmtpDeliveryMethod.Network;

            smtp.Credentials = new NetworkCredential(email, password);
            // Added before SendEmail adds its disposing handler, so the result is shown before the
            // objects are disposed.
            smtp.SendCompleted += new SendCompletedEventHandler(SendCompletedCallback);
            // A false return means the send never started and no completion event will come, so
            // the failure is shown here.
            if (!SendEmail(mail, smtp, "Hello"))
            {
                showSentTestResult(false);
            }
        }

        /// <summary>
        /// Send email to the current receivers     
        /// <param name="body">Email body</param>
        /// <param name="subject">Email subject</param>
        /// </summary>        
        public static void sendEmailToReceivers(String body, String subject)
        { 
            //initialize
            String msgBody = "Hello, I'm just writing this to say Hi!\n[DMS Local] status is ok \nTry to tell you this GOOOOOOOOD news\n";

            //send email setup
            MailMessage mail = new MailMessage();
            mail.From = new MailAddress(Properties.Settings.Default.FromEmailAddress, "DMS Local send a mail to you!", Encoding.UTF8);

            foreach(var receiver in Properties.Settings.Default.Receivers)
            {
                mail.To.Add(receiver);
            }

            mail.Body = body == "" ? msgBody : body;

            //sending
            SmtpClient smtp = new SmtpClient(Properties.Settings.Default.STMPServer, int.Parse(Properties.Settings.Default.STMPPort));
            smtp.UseDefaultCredentials = false;
            // The timeout comes straight from the saved text and is parsed the same way as the
            // port.
            smtp.Timeout = int.Parse(Properties.Settings.Default.TimeOut);
            smtp.EnableSsl = Properties.Settings.Default.SecureConnection;//開啟安全验证
            smtp.DeliveryMethod = SmtpDeliveryMethod.Network;

            smtp.Credentials = new NetworkCredential(Properties.Settings.Default.Username, 
                                                        Util.DecodeSaltedHash(Properties.Settings.Default.Password,"SALT_PLACEHOLDER"));

            SendEmail(mail, smtp, subject);
        }

        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            string selectedItem = CB_EmailServer.SelectedItem.ToString();

            // Each preset fixes the server and port 587, forces authentication on and locks the
            // checkbox. Custom empties server and port and unlocks the checkbox. Any other text
            // matches no case and changes nothing.
            switch (selectedItem)
            {
                case "Gmail (Secure Login, recommanded)":
                    {
                        TB_STMPServer.Text = "smtp.gmail.com";
                        TB_STMPPort.Text = "587";
                        chkEnable.IsChecked = true;
                        chkEnable.IsEnabled = false;
                        break;
                    }
                case "Yahoo":
                    {
                        TB_STMPServer.Text = "smtp.mail.yahoo.com";
                        TB_STMPPort.Text = "587";
                        chkEnable.IsChecked = true;
                        chkEnable.IsEnabled = false;
                        break;
                    }
                case "Outlook":
                    {
                        TB_STMPServer.Text = "smtp.live.com";
                        TB_STMPPort.Text = "587";
                        chkEnable.IsChecked = true;
                        chkEnable.IsEnabled = false;
                        break;
                    }
                case "QQ":
                    {
                        TB_STMPServer.Text = "smtp.qq.com";
                        TB_STMPPort.Text = "587";
                        chkEnable.IsChecked = true;
                        chkEnable.IsEnabled = false;
                        break;
                    }
                case "Custom":
                    {
                        TB_STMPServer.Text = "";
                        TB_STMPPort.Text = "";
                        chkEnable.IsChecked = false;
                        chkEnable.IsEnabled = true;
                        break;
                    }

            }

        }

        
        private void chkEnable_Checked(object sender, RoutedEventArgs e)
        {

            // The field can still be null if the checkbox raises this event while the window's
            // XAML is loading.
            if(Grid_SMTPAuthencation != null)
            {
                Grid_SMTPAuthencation.IsEnabled = true;
            }
        }

        private void chkEnable_Unchecked(object sender, RoutedEventArgs e)
        {
            if (Grid_SMTPAuthencation != null)
            {
                Grid_SMTPAuthencation.IsEnabled = false;
            }
        }

        private void Button_EMailSettingReset_Click(object sender, RoutedEventArgs e)
        {
            // Hides any earlier result before asking; the dialog decides whether the fields are
            // cleared.
            EmailTestRefreshImage.Visibility = Visibility.Hidden;
            LB_EMailSettingTestResult.Visibility = Visibility.Hidden;
            Button_EMailSettingTestResult.Visibility = Visibility.Hidden;
            clearEmailSettingsDialog();
        }

        private void Button_EMailSettingTest_Click(object sender, RoutedEventArgs e)
        {
            LB_EMailSettingTestResult.Content = "";
            LB_EMailSettingTestResult.Visibility = Visibility.Hidden;
            Button_EMailSettingTestResult.Visibility = Visibility.Hidden;
            EmailTestRefreshImage.Visibility = Visibility.Visible;
            // Both buttons stay disabled until showSentTestResult runs, so a second test cannot
            // start while one is pending.
            Button_EMailSettingTest.IsEnabled = false;
            Button_EMailSettingReset.IsEnabled = false;
            sendEmailToReceivers();
        }

        /// <summary>
        /// Rewrites the stored receiver list from People in display order, then copies every
        /// control into the settings and calls Save so they persist.
        /// </summary>
        private void SaveEmailSettings()
        {
            //save receivers 
            if(Properties.Settings.Default.Receivers == null)
            {
                Properties.Settings.Default.Receivers = new StringCollection();
            }
            // Cleared first so that removed receivers do not stay stored.
            Properties.Settings.Default.Receivers.Clear();
            foreach (var record in People)
            {
                Properties.Settings.Default.Receivers.Add(record.eMailAddress);
            }

            //events settings
            Properties.Settings.Default.SystemError = (bool)CB_SystemError.IsChecked;
            Properties.Settings.Default.LampError = (bool)CB_LampError.IsChecked;
            Properties.Settings.Default.FanError = (bool)CB_FanError.IsChecked;
            Properties.Settings.Default.TemperatureError = (bool)CB_TempError.IsChecked;


            //Email setting settings
            Properties.Settings.Default.EMailServer = CB_EmailServer.SelectedItem.ToString();
            Properties.Settings.Default.FromEmailAddress = TB_FromEmailAddress.Text.ToString();
            Properties.Settings.Default.STMPServer = TB_STMPServer.Text.ToString();
            Properties.Settings.Default.STMPPort = TB_STMPPort.Text.ToString();
            Properties.Settings.Default.TimeOut = TB_Timeout.Text;
            Properties.Settings.Default.NeedAuthentication = (bool)chkEnable.IsChecked;
            Properties.Settings.Default.Username = TB_Username.Text.ToString();
            // The password is stored through Util.EncodeSaltedHash, the counterpart of the decode
            // in loadEmailSettings.
            Properties.Settings.Default.Password = Util.EncodeSaltedHash(TB_Password.Password, "SALT_PLACEHOLDER");
            Properties.Settings.Default.SecureConnection = (bool)CB_SecureConnection.IsChecked;

            Properties.Settings.Default.Save();
        }


        private void Button_Save(object sender, RoutedEventArgs e)//save
        {
            // A disabled test button is taken as the sign that the settings are incomplete; the
            // user may still save after confirming.
            if(Button_EMailSettingTest.IsEnabled == false)
            {
                Dialog d = new Dialog(CultureHelper.Translate("Incomplete_Information"), CultureHelper.Translate("Some_Email_settings_are_not_complete_or_invalid_The_Email_alert_function_might_not_work_properly") + ". \n\n" + CultureHelper.Translate("Would_you_like_to_save_it_anyway") + "?", CultureHelper.Translate("Save_anyway"), CultureHelper.Translate("BtnCancel"), false);
                if (d.ShowDialog() == true)
                {
                    SaveEmailSettings();
                    this.Close();
                }
                else
                {
                    d.Close();
                }
            }
            else
            {
                SaveEmailSettings();
                this.Close();          
            }
            
        }

        private void Button_Cancel(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Custom servers need no username or password here, while presets need both to be
        /// non-empty. The authentication checkbox is not consulted.
        /// </summary>
        private Boolean isReadyForEmailAccount()
        {
            if (CB_EmailServer.SelectedItem.ToString() == "Custom")
            {
                return true;
            }

            if (TB_Username.Text != "" && TB_Password.Password != "")
            {
                return true;
            }

            return false;
        }

        private Boolean isReadyForEmailSetting()
        {
            // True only when the sender parses as an address, the server, port and timeout are
            // non-empty, and the account check passes. For a preset, an empty password alone makes
            // it false.
            if (isValidEmailFormat(TB_FromEmailAddress.Text) && TB_STMPServer.Text != "" && TB_STMPPort.Text != "" && TB_Timeout.Text != "" && isReadyForEmailAccount())
            {
                return true;
            }

            return false;
        }

        private void EmailSetting_TextChanged(object sender, TextChangedEventArgs e)
        {
            if(isReadyForEmailSetting() && isValidEmailFormat(TB_FromEmailAddress.Text))
            {
                Button_EMailSettingTest.IsEnabled = true;
            }
            else
            {
                Button_EMailSettingTest.IsEnabled = false;
            }
        }

        /// <summary>
        /// Password edits raise no TextChanged, so this separate handler rechecks readiness.
        /// </summary>
        private void TB_Password_PasswordChanged(object sender, RoutedEventArgs e)
        {
            if(isReadyForEmailSetting())
            {
                Button_EMailSettingTest.IsEnabled = true;
            }
            else
            {
                Button_EMailSettingTest.IsEnabled = false;
            }
        }

        private bool isValidEmailFormat(string emailAddress)
        {
            try
            {
                var addr = new System.Net.Mail.MailAddress(emailAddress);
                return addr.Address == emailAddress;
            }
            catch
            {
                return false;
            }
        }


        private int existedEmailReceiversIndex(String receiver)
        {
            bool found = false;
            int ret = 0;

            if(People.Count < 1)
            {
                return -1;
            }
            foreach(var r in People)
            {
                if(String.Compare(receiver, r.eMailAddress, false) == 0)
                {
                    found = true;
                    break;
                }
            
                ret ++;
            }

            if(!found)
            {
                return -1;
            }

            return ret;
        }

        private void TB_EmailAddress_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The add button is enabled only for non-empty text that passes isValidEmailFormat.
            if (TB_EmailAddress.Text != "")
            {               
                if (isValidEmailFormat(TB_EmailAddress.Text.ToString()))
                {
                    Button_AddReceiver.IsEnabled = true;
                }
                else
                {
                    Button_AddReceiver.IsEnabled = false;
                }
                
            }
            else
            {
                Button_AddReceiver.IsEnabled = false;
            }
        }

        private void DigitOnly_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Marks the input as handled, so it is not inserted, when the typed text contains any
            // non-digit character.
            e.Handled = Regex.IsMatch(e.Text, "[^0-9]+");
        }

        //check whether need to send email
        public static Boolean CheckError(String errorMessage)
        {
            switch (MdaCommand.Instance.ledErrorMapping[errorMessage])
            {
                case "systemerror":
                    {
                        if (false == Properties.Settings.Default.SystemError)
                        {
                            return false;
                        }
                        break;
                    }
                case "lamperror":
                    {
                        if (false == Properties.Settings.Default.LampError)
                        {
                            return false;
                        }
                        break;
                    }
                case "fanerror":
                    {
                        if (false == Properties.Settings.Default.FanError)
                        {
                            return false;
                        }
                        break;
                    }
                case "temperror":
                    {
                        if (false == Properties.Settings.Default.TemperatureError)
                        {
                            return false;
                        }
                        break;
                    }
                default: return false;
            }
            return true;
        }

        /// <summary>
        /// One row of the receiver list; raising PropertyChanged on set lets bound controls show a
        /// changed address.
        /// </summary>
        public class EmailReceiver : INotifyPropertyChanged
        {
            private string _eMailAddress;
            public string eMailAddress
            {
                get { return _eMailAddress; }
                set
                {
                    _eMailAddress = value;
                    OnPropertyChanged("eMailAddress");

                }
            }

            public event PropertyChangedEventHandler PropertyChanged;

            private void OnPropertyChanged(string propName)
            {
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }
    }


}
