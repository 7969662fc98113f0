/*
 * Binding converter that inverts a bool. A null or non-bool value counts as false, so it becomes
 * true.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Telnorex.Converters
{
    /// <summary>
    /// Gives the opposite of a bool, both ways.
    /// </summary>
    public class NegateBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(value is bool b && b);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The same rule applies on the way back, so a two-way binding round-trips.
            return !(value is bool b && b);
        }
    }
}
