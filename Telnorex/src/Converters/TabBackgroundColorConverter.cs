using System;
using System.Globalization;
using Xamarin.Forms;

namespace Telnorex.Converters
{
    /// <summary>
    /// Turns a tab's IsOpenned into the App.xaml label style: LabelTabSelected when open,
    /// LabelTabUnselected otherwise.
    /// </summary>
    public class TabBackgroundColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Application.Current.Resources[value is bool isOpenned && isOpenned ? "LabelTabSelected" : "LabelTabUnselected"];
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
