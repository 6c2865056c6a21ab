using System.Windows;
using mdaTool.pop;

namespace mdaTool
{
    /// <summary>
    /// The start: applies the saved language, then asks for the local password when one is set,
    /// else opens the main window the way LoginDialog does after a login. The application ends
    /// through Shutdown (the tray's Exit or the login's Cancel) or when the login is closed with
    /// its X, the last window; the main window only hides on close, so it keeps the program alive.
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            CultureHelper.SetCulture(ConfigSetting.Default.CurrentLangue);
            if (!string.IsNullOrEmpty(mdaTool.Properties.Settings.Default.AccountPassword))
            {
                new LoginDialog().Show();
            }
            else
            {
                Util.MainWindow = new MainWindow();
                Util.MainWindow.InitNotifyIcon();
                Util.MainWindow.Show();
            }
        }
    }
}
