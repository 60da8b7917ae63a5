/*
 * List box item whose position follows its ItemPoint dependency property. Each change of ItemPoint
 * starts a SlideTo animation that moves the item toward the new X and Y with a cubic ease in-out.
 * The default value is default(Point), that is (0, 0).
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using _selmeTro.Common.Wpf.Utility;
using Artefact.Animation;
using System.Windows.Media.Effects;

namespace Desktop.Views.StackFile
{
    /// <summary>
    /// スタックファイルリストボックスに表示するパネルです。
    /// </summary>
    public class StackFileContainer : ListBoxItem
    {
        /// <summary>
        /// MSウイルスチェック、真ん中ボタンコンテキストメニュー対応で追加したメンバ。
        /// </summary>
        private EventSweep esweep;

        /// <summary>
        /// ItemPointプロパティ
        /// </summary>
        public static readonly DependencyProperty ItemPointProperty = DependencyProperty.Register("ItemPoint", typeof(Point), typeof(StackFileContainer), new PropertyMetadata(default(Point), OnItemPointChanged));
        public StackFileContainer()
        {
        }

        private void StackFileContainer_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            esweep = new EventSweep();
        }

        private void StackFileContainer_Unloaded(object sender, RoutedEventArgs e)
        {
            esweep.LeaveEventListener();
        }

        /// <summary>
        /// Point取得/設定処理
        /// </summary>
        public Point ItemPoint
        {
            get { return (Point)GetValue(ItemPointProperty); }
            set { SetValue(ItemPointProperty, value); }
        }

        /// <summary>
        /// ItemPointに変更があった時、座標移動する。
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="e"></param>
        private static void OnItemPointChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            // e.NewValue is a Point here, because the property is registered with type Point.
            Point p = (Point)e.NewValue;
            // The property is registered on StackFileContainer, itself a UIElement, so the cast
            // yields the item being moved. For ItemPoint (120, 40) the slide heads to X 120, Y 40.
            UIElement v = obj as UIElement;
            v.SlideTo(p.X, p.Y, 0.2, AnimationTransitions.CubicEaseInOut, 0).Complete += ((EaseObject ss, double ee) => { });
        }
    }
}
