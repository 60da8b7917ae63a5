/*
 * Sets up localized resources when attached to an element. It first merges a root language
 * dictionary into the application's resources and points the culture resource holder at the
 * element. It then picks a culture from the stored config and merges the localized dictionary into
 * the element's own resources.
 */
using System;
using System.Windows.Interactivity;
using System.Windows;
using System.Globalization;
using Common.Library;
using Common.Library.External;
using _selmeTro.Common.Wpf.Manager;
namespace Facebook.Views.Behaviors
{
	/// <summary>
	/// 提供變更語系的行為。
	/// </summary>
	public class DashboardCultureResourcesBehavior : Behavior<FrameworkElement>
	{
		protected override void OnAttached()
		{
			base.OnAttached();

			var dictionary = new ResourceDictionary();
			dictionary.Source = new Uri("/Facebook.Resource;component/DashboardLanguageResourceRoot.xaml", UriKind.Relative);
			Application.Current.Resources.MergedDictionaries.Add(dictionary);

			Resource.FacebookCultureResources.Parent = this.AssociatedObject;

			EntityConfig entityConfig =
			  GlobalVariableManager.Instance.GetValue(GlobalVariableKeyEnum.CONFIG) as EntityConfig;
			ExternalAppHelper.MagicDesktopType desktopType;
			// "auto" lets the product type decide: a detected Standard type forces ja-JP, while
			// any other type, or a failed detection, falls back to the thread's current culture.
			if (entityConfig.Language == "auto")
			{
				if (ExternalAppHelper.GetMagicDesktopProductType(out desktopType))
				{
					if (desktopType == ExternalAppHelper.MagicDesktopType.Standard)
					{
						Resource.FacebookCultureResources.ChangeCulture(CultureInfo.GetCultureInfo("ja-JP"));
					}
					else
					{
						Resource.FacebookCultureResources.ChangeCulture(CultureInfo.CurrentCulture);
					}
				}
				else
				{
					Resource.FacebookCultureResources.ChangeCulture(CultureInfo.CurrentCulture);
				}
			}
			else
			{
				// Any other value is taken as a culture name, and GetCultureInfo throws
				// CultureNotFoundException for a name it does not know.
				Resource.FacebookCultureResources.ChangeCulture(CultureInfo.GetCultureInfo(entityConfig.Language));
			}

			var dictionary1 = new ResourceDictionary();
			dictionary1.Source = new Uri("/Facebook.Resource;component/DashboardLanguageResourceDictionary.xaml", UriKind.Relative);
			AssociatedObject.Resources.MergedDictionaries.Add(dictionary1);
		}
	}
}
