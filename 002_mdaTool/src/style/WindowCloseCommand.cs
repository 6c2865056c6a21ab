/*
 * A close command whose effect depends on the window passed as the parameter. A MainWindow is
 * hidden, an AgentMode is minimized and dropped from the taskbar, and any other Window is closed.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace mdaTool.style
{
    public class WindowCloseCommand : ICommand
    {
        public bool CanExecute(object parameter)
        {
            return true;
        }

        /// <summary>
        /// CanExecute never changes, so the event keeps no handlers.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { }
            remove { }
        }

        public void Execute(object parameter)
        {
            Window win = parameter as Window;
            if (parameter is MainWindow) {
                win.Hide();
            }
            else if (parameter is AgentMode) {
                win.WindowState = WindowState.Minimized;
                win.ShowInTaskbar = false;
            }
            else {
                // A parameter that is not a Window is ignored.
                if(win != null) win.Close();
            }
        }
    }
}
