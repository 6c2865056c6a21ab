/*
 * Maps an error count to the settings button's idle image for a one-way binding: a positive count
 * picks the notice image and zero picks the normal one.
 */
using System;
using System.Windows.Data;

namespace mdaTool.style
{
    public class SettingNormalImageErrorCountConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The value must be a boxed int, and negative counts fall through to an empty path.
            if ((int)value > 0)
            {
                return "icons/button/settings_notice_bt.png";
            }
            else if ((int)value == 0)
            {
                return "icons/button/settings_normal_bt.png";
            }

            return "";
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
