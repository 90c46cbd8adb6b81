/*
 * Turns a bound value into true only when it is a string with at least one non-whitespace
 * character; null, empty, blank or non-string values give false.
 */
using System;
using System.Globalization;
namespace CALBEVEX.Mobile.Converter
{
    public class StringNullOrEmptyBoolConverter : Xamarin.Forms.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !string.IsNullOrWhiteSpace(value as string);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
