/*
 * Defines an attached VerticalOffset property that scrolls a ScrollViewer whenever the property's
 * value changes. A view model can bind a number to it and move the scroll position from code;
 * RegistrationDialogViewModel's InitVerticalOffset relies on this to return to the top.
 */
using System.Windows;
using System.Windows.Controls;

namespace Desktop.ViewModels.Dialog
{
    public class ScrollViewerBehaviors
    {
        /// <summary>
        /// ScrollViewerBehaviorsプロバティ
        /// </summary>
        public static readonly DependencyProperty VerticalOffsetProperty =
            DependencyProperty.RegisterAttached("VerticalOffset", typeof(double), typeof(ScrollViewerBehaviors),
                new FrameworkPropertyMetadata(0.0, OnVerticalOffsetChanged));

        /// <summary>
        /// ScrollViewerBehaviorsプロパティのゲッター
        /// </summary>
        /// <param name="d"></param>
        /// <returns></returns>
        public static double GetVerticalOffset(DependencyObject d)
        {
            return (double)d.GetValue(VerticalOffsetProperty);
        }

        /// <summary>
        /// ScrollViewerBehaviorsプロパティのセッター
        /// </summary>
        /// <param name="d"></param>
        /// <param name="value"></param>
        public static void SetVerticalOffset(DependencyObject d, double value)
        {
            d.SetValue(VerticalOffsetProperty, value);
        }

        /// <summary>
        /// DependencyPropertyで登録したプロパティの値の変更時に呼ばれるメソッド
        /// </summary>
        /// <param name="d"></param>
        /// <param name="e"></param>
        private static void OnVerticalOffsetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            //スクロールを先頭に戻す処理
            ScrollViewer scv = (ScrollViewer)d;
            // The view scrolls to exactly the new value, so setting 0 scrolls to the top.
            scv.ScrollToVerticalOffset((double)e.NewValue);
        }
    }
}
