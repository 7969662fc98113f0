using System;
using System.Globalization;
using Xamarin.Forms;

namespace Telnorex.Converters
{
    /// <summary>
    /// Turns a percentage (int, or its text) into the word that completes "… performant que …":
    /// "moins" when negative, "plus" otherwise, the same rule as BaseTabViewModel.
    /// </summary>
    public class IntSignToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int.TryParse(value?.ToString(), out var number);
            return number < 0 ? "moins" : "plus";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
