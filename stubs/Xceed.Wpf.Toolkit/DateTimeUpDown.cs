// Stand-in for Xceed.Wpf.Toolkit.DateTimeUpDown of the Extended WPF Toolkit, which no registry here
// serves: a text box that shows Value in FormatString and parses what is typed back into Value.
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]

namespace Xceed.Wpf.Toolkit
{
    public enum DateTimeFormat { FullDateTime, LongDate, LongTime, ShortDate, ShortTime, Custom }

    public class DateTimeUpDown : TextBox
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(nameof(Value), typeof(DateTime?), typeof(DateTimeUpDown),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((DateTimeUpDown)d).ShowValue()));

        public DateTimeFormat Format { get; set; } = DateTimeFormat.FullDateTime;
        public string FormatString { get; set; } = "";

        public DateTime? Value
        {
            get { return (DateTime?)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        private string Pattern => Format == DateTimeFormat.Custom ? FormatString : "G";

        private void ShowValue()
        {
            Text = Value.HasValue ? Value.Value.ToString(Pattern, CultureInfo.CurrentCulture) : "";
        }

        protected override void OnLostFocus(RoutedEventArgs e)
        {
            base.OnLostFocus(e);
            // A typed time keeps the date part of the current value.
            if (DateTime.TryParse(Text, CultureInfo.CurrentCulture, DateTimeStyles.NoCurrentDateDefault, out var typed))
                Value = typed.Date == DateTime.MinValue ? (Value ?? DateTime.Today).Date + typed.TimeOfDay : typed;
            else
                ShowValue();
        }
    }
}
