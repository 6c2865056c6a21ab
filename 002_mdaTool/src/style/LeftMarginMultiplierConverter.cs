/*
 * Converts a TreeViewItem into a left margin of Length times the depth from its GetDepth
 * extension, so nested items indent in equal steps. For Length 19 and depth 2, the left margin is
 * 38 and the other sides are 0.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace mdaTool.style
{
    public class LeftMarginMultiplierConverter : IValueConverter
    {
        public double Length { get; set; }
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            TreeViewItem item = value as TreeViewItem;
            // Anything that is not a TreeViewItem, including null, gets no indent.
            if (item == null) {
                return new Thickness(0);
            }
            return new Thickness(Length * item.GetDepth(), 0.0, 0.0, 0.0);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The converter works in one direction only.
            throw new NotImplementedException();
        }
    }
}
