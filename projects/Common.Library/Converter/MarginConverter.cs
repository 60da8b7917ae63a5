/*
 * Converts a double into a Thickness that has the value on one side and zero on the others. The
 * side comes from the converter's own ConverterParameter dependency property, which defaults to
 * TOP, not from the binding's parameter argument, which Convert ignores. Deriving from
 * DependencyObject is what lets that property be set or bound in XAML.
 */
using System;
using System.Windows.Data;
using System.Windows.Media.Animation;
using System.Windows;

namespace selmeTro.Common.Wpf.Converter
{
    /// <summary>
    /// double型の値を thickness に変換する
    /// </summary>
    [ValueConversion(typeof(double), typeof(Thickness))]
    public class MarginConverter : DependencyObject, IValueConverter
    {
        public enum Direction
        {
            LEFT,
            TOP,
            RIGHT,
            BOTTOM
        }
        public Direction ConverterParameter
        {
            get { return (Direction)GetValue(converterParameterProperty); }
            set { SetValue(converterParameterProperty, value); }
        }
        /// <summary>
        /// Registered under the name ConverterParameter. The metadata default makes an instance
        /// whose direction is never set pad the top.
        /// </summary>
        private static DependencyProperty converterParameterProperty =
            DependencyProperty.Register(
                    "ConverterParameter",
                    typeof(Direction),
                    typeof(MarginConverter),
                    new FrameworkPropertyMetadata(Direction.TOP));

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {

            // The unboxing cast requires a boxed double, so an int, a string or null throws here.
            double v = (double)value;
            Thickness th;

            // For example, 12 with RIGHT gives Thickness(0, 0, 12, 0).
            switch (ConverterParameter)
            {
                case Direction.TOP:
                    th = new Thickness(0, v, 0, 0);
                    break;
                case Direction.LEFT:
                    th = new Thickness(v, 0, 0, 0);
                    break;
                case Direction.RIGHT:
                    th = new Thickness(0, 0, v, 0);
                    break;
                case Direction.BOTTOM:
                    th = new Thickness(0, 0, 0, v);
                    break;
                // Reached only by a Direction value outside the four named members, which produces
                // a zero Thickness.
                default:
                    th = new Thickness(0);
                    break;
            }
            return th;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new Exception("The method or operation is not implemented.");
        }

    }
}
