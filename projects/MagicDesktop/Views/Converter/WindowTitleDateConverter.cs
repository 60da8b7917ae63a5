/*
 * Formats a DateTime for display using the format string in the ConverterParameter dependency
 * property and a culture taken from CultureResources. The binding's own parameter and culture are
 * ignored. ConvertBack turns text back into a DateTime when it can.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Desktop.Views.Converter
{
    [ValueConversion(typeof(System.DateTime), typeof(string))]
    public class WindowTitleDateConverter : DependencyObject, IValueConverter
    {
        /// <summary>
        /// Defaults to "F", the standard full date and long time pattern, and can be set from XAML.
        /// </summary>
        private static DependencyProperty converterParameterProperty = DependencyProperty.Register("ConverterParameter", typeof(string), typeof(WindowTitleDateConverter), new FrameworkPropertyMetadata("F"));

        public string ConverterParameter
        {
            get { return (string)GetValue(converterParameterProperty); }
            set { SetValue(converterParameterProperty, value); }
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value must be a DateTime; the unboxing cast throws for anything else, including
            // null.
            return ((DateTime)value).ToString(ConverterParameter, _Application.Resource.CultureResources.GetCulture());
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string valueStr = value.ToString();
            DateTime resultDateTime;
            // TryParse reads the text with the current thread culture; text it cannot parse is
            // returned unchanged.
            if (DateTime.TryParse(valueStr, out resultDateTime))
            {
                return resultDateTime;
            }
            return value;
        }
    }
}
