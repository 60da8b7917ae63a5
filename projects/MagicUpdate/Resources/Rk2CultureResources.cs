/*
 * Switches the UI culture at runtime by setting Resources.Culture and then refreshing the
 * ObjectDataProvider registered in application resources as "ResourcesInstance", so that bindings
 * through it re-query.
 */
using System.Windows;
using System.Windows.Data;
using System.Globalization;

namespace TELDANEX.Raku2.Resources
{
    public class Rk2CultureResources
    {
        public Resources GetResourceInstance()
        {
            return new Resources();
        }

        static ObjectDataProvider provider;

        public static ObjectDataProvider ResourceProvider
        {
            get
            {
                // Looked up once and cached; stays null while no Application exists.
                if (provider == null && Application.Current != null)
                {
                    provider = (ObjectDataProvider)Application.Current.FindResource("ResourcesInstance");
                }

                return provider;
            }
        }

        public static void ChangeCulture(CultureInfo culture)
        {
            Resources.Culture = culture;
            // Runs after the culture is set, so the re-queried data uses the new culture.
            ResourceProvider.Refresh();
        }
    }
}
