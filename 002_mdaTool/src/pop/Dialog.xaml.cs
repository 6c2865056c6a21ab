/*
 * One message window whose layout depends on which constructor is used: a single OK button that
 * just closes, one captioned button on the left or right, a read-only text box for copyable text,
 * or a left/right pair with an optional input box and set widths. The left and right buttons
 * report through DialogResult, true and false, which ends a ShowDialog call; the OK button closes
 * without setting a result. When the input box is shown, its TextChanged handler keeps the left
 * button disabled while the box is empty.
 */
using System.Windows;
using System.Windows.Controls;

namespace mdaTool.pop
{
    /// <summary>
    /// MessageDialog.xaml 的互動邏輯
    /// </summary>
    public partial class Dialog : Window
    {
        /// <param name="title"> 標題 </param>
        /// <param name="message"> 訊息 </param>
        /// <param name="buttonContent"> 按鈕文字，如果不指定則顯示預設值"OK" </param>
        public Dialog(string title, string message, string buttonContent = "OK")
        {
            InitializeComponent();
            
            this.Title = title;
            TextBlock.Text = message;

            TextBox.Visibility = Visibility.Collapsed;
            LeftButton.Visibility = Visibility.Collapsed;
            RightButton.Visibility = Visibility.Collapsed;
            OkButton.Visibility = Visibility.Visible;

            OkButton.Content = buttonContent;
        }

        /// <summary>
        /// Shows only one button, on the left when left is true and on the right otherwise; both
        /// get the caption, so either side reads the same.
        /// </summary>
        public Dialog(string title, string message, bool left, string ButtonContent)
        {
            InitializeComponent();

            this.Title = title;
            TextBlock.Text = message;

            TextBox.Visibility = Visibility.Collapsed;

            LeftButton.Visibility = left == true ? Visibility.Visible : Visibility.Collapsed;
            RightButton.Visibility = left == true ? Visibility.Collapsed : Visibility.Visible;

            LeftButton.Content = ButtonContent;
            RightButton.Content = ButtonContent;
        }

        /// <summary>
        /// Puts editMessage in a borderless read-only text box, so it looks like a label but its
        /// text can still be selected; hasTextBlock hides the message line above it.
        /// </summary>
        public Dialog(bool hasTextBlock, string title, string message, string editMessage, string buttonContent = "OK")
        {
            InitializeComponent();

            Title = title;
            TextBlock.Text = message;
            TextBlock.Visibility = hasTextBlock ? Visibility.Visible : Visibility.Collapsed;

            TextBox.Text = editMessage;
            TextBox.BorderThickness = new Thickness(0);
            TextBox.IsReadOnly = true;

            LeftButton.Visibility = Visibility.Collapsed;
            RightButton.Visibility = Visibility.Collapsed;
            OkButton.Visibility = Visibility.Visible;

            OkButton.Content = buttonContent;
        }

        /// <summary>
        /// Button visibility is left as the layout declares it; only the text box is toggled here.
        /// </summary>
        public Dialog(string title, string message, string leftButtonContent, string rightButtonContent, bool hasTextBox = false)
        {
            InitializeComponent();

            this.Title = title;
            TextBlock.Text = message;

            TextBox.Visibility = hasTextBox ? Visibility.Visible : Visibility.Collapsed;
            LeftButton.Content = leftButtonContent;
            RightButton.Content = rightButtonContent;
        }

        /// <summary>
        /// Same as the previous overload, but also sets each button's width in device-independent
        /// units, with the right one defaulting to 100.
        /// </summary>
        public Dialog(string title, string message, string leftButtonContent, string rightButtonContent, bool hasTextBox, int leftButtonWidth, int righttButtonWidth = 100)
        {
            InitializeComponent();

            this.Title = title;
            TextBlock.Text = message;

            TextBox.Visibility = hasTextBox ? Visibility.Visible : Visibility.Collapsed;
            LeftButton.Width = leftButtonWidth;
            RightButton.Width = righttButtonWidth;
            LeftButton.Content = leftButtonContent;
            RightButton.Content = rightButtonContent;
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void LeftButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        private void RightButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        /// <summary>
        /// Ties the left button to input being present, so a true result can't be returned with an
        /// empty box; whitespace alone still counts as input.
        /// </summary>
        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (TextBox.Text != "")
            {
                LeftButton.IsEnabled = true;
            }
            else
            {
                LeftButton.IsEnabled = false;
            }
        }
    }
}
