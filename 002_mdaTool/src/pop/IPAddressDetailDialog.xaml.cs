using System.Windows;

namespace mdaTool.pop
{
    /// <summary>
    /// Shows the selected device's addresses read-only; the text can be selected and copied.
    /// </summary>
    public partial class IPAddressDetailDialog : Window
    {
        public IPAddressDetailDialog(string title, string macAddress, string ip, string subnetMask, string defaultGateway, string buttonContent)
        {
            InitializeComponent();
            Title = title;
            TextBoxMacAddress.Text = macAddress;
            TextBoxIP.Text = ip;
            TextBoxSubnetMask.Text = subnetMask;
            TextBoxDefaultGateway.Text = defaultGateway;
            ButtonOK.Content = buttonContent;
        }

        private void ButtonOK_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
