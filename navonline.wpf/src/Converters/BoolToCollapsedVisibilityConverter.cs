/*
 * Maps a boolean binding value to Visible for true, and to Collapsed for false or null, so hidden
 * elements take no layout space; a non-boolean value fails the unboxing cast, and converting back
 * is unsupported.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace navonline.wpf.Converters
{
    public class BoolToCollapsedVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value != null)
                return ((bool)value) ? Visibility.Visible : Visibility.Collapsed;
            else return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

    }
}
