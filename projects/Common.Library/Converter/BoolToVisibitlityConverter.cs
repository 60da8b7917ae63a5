/*
 * Converts a bool binding value to a Visibility for WPF bindings. True gives Visible and false
 * gives whatever the ConverterParameter dependency property holds, which is Collapsed by default.
 * A binding parameter string "Neg" flips the bool first. Because the class derives from
 * DependencyObject, the fallback visibility can be set in XAML. Non-bool input stays Visible, and
 * converting back is not supported.
 */
namespace _selmeTro.Common.Wpf.Converter
{
    using System;
    using System.Windows;
    using System.Windows.Data;

    /// <summary>
    /// bool値をVisibilityに変換するクラスです。
    /// parameter文字列が"Neg"であれば反転する。
    /// </summary>
    public class BoolToVisibitlityConverter : DependencyObject, IValueConverter
    {
        /// <summary>
        /// 巻き込めコンバーターパラメータ
        /// </summary>
        private static DependencyProperty converterParameterProperty =
            DependencyProperty.Register("ConverterParameter", typeof(Visibility), typeof(BoolToVisibitlityConverter), 
            new FrameworkPropertyMetadata(Visibility.Collapsed));

        /// <summary>
        /// コンバーターパラメータプロパティ(各パラメータは使用時に注意)
        /// </summary>
        public Visibility ConverterParameter
        {
            // Reads the registered dependency property, so a value set in XAML or by binding is
            // the one Convert returns for false.
            get { return (Visibility)GetValue(converterParameterProperty); }
            set { SetValue(converterParameterProperty, value); }
        }

        /// <summary>
        /// 変換処置
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Default for null or non-bool input, so the target stays visible.
            Visibility result = Visibility.Visible;

            if (value is bool) {
                bool boolValue = (bool)value;

                // parameter側に"Neg"の記載があれば反転
                if (parameter != null && parameter is string && parameter as string == "Neg")
                {
                    // Example: value false with parameter "Neg" becomes true and yields Visible.
                    boolValue = !boolValue;
                }
                // Example: false, no parameter and ConverterParameter left at default gives
                // Collapsed; with ConverterParameter set to Hidden the same input gives Hidden.
                result = boolValue ? Visibility.Visible : ConverterParameter;
            }

            return result;
        }

        /// <summary>
        /// バック
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // One-way only: a TwoWay binding throws here when the target pushes a value back.
            throw new NotSupportedException();
        }
    }
}
