/*
 * Switches the culture used by both string resource classes, then refreshes a WPF data provider
 * taken from the application's resources so anything bound through it reads the strings again. The
 * provider is looked up once and cached.
 */
using System.Windows;
using System.Windows.Data;
using Facebook.Resource;
using System.Globalization;


namespace Facebook.Resource
{
    public class FacebookCultureResources
    {
        static ObjectDataProvider provider;
        public static FrameworkElement Parent { get; set; }

        public DashboardInnerResources GetResourceInstance()
        {
            return new DashboardInnerResources();
        }

        public static ObjectDataProvider ResourceProvider
        {
            get
            {
                // The provider stays null while there is no current Application, and the lookup is
                // retried on the next access.
                if (provider == null && Application.Current != null)
                {
                    provider = (ObjectDataProvider)Application.Current.FindResource("DashboardResourcesInstance");
                }
                return provider;
            }
        }

        /// <summary>
        /// ロケールを変更する
        /// </summary>
        /// <param name="culture"></param>
        public static void ChangeCulture(CultureInfo culture)
        {
            // Both cultures must be set before the refresh so re-read bindings see the new
            // culture. The refresh needs a running Application with that resource, or
            // ResourceProvider is null.
            DashboardInnerResources.Culture = culture;
            DashboardMessageResources.Culture = culture;
            ResourceProvider.Refresh();
        }
    }
}
