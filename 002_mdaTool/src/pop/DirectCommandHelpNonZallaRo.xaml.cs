/*
 * Help window with no logic beyond binding its DataContext to itself and closing when the close
 * button is clicked.
 */
using System.Windows;

namespace mdaTool.pop
{
    /// <summary>
    /// DirectCommandHelpNonZallaRo.xaml 的互動邏輯
    /// </summary>
    public partial class DirectCommandHelpNonZallaRo : Window
    {
        public DirectCommandHelpNonZallaRo()
        {
            InitializeComponent();
            DataContext = this;
        }

        private void ButtonClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
