/*
 * Cuts the attached ColorPicker's AvailableColors down to its first half when the behavior
 * attaches.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Windows.Controls;

namespace Desktop.Views.Behaviors
{
	public class ColorPickerShrinkBehavior : System.Windows.Interactivity.Behavior<ColorPicker>
	{
		protected override void OnAttached()
		{
			base.OnAttached();

			// 背景色属性に関しては、下2列は標準表示色では半額がやや暗いので使用色を狭める
			// ColorPickerコントロールはICollectionViewをBindingに使用しているが、
			// 直接CollectionViewにアクセスできないのでここで対応＿○_

			int ShrinkMax = this.AssociatedObject.AvailableColors.Count / 2;
			// Each pass removes the last item, keeping the front; e.g. 141 colors gives ShrinkMax
			// 70 and leaves 71.
			for(int i = 0; i < ShrinkMax; i++)
			{
				int currentCount = this.AssociatedObject.AvailableColors.Count - 1;
				this.AssociatedObject.AvailableColors.RemoveAt( currentCount );
			}
		}
	}
}
