/*
 * Switches the language of WPF-bound text by setting the static culture of the resource class and
 * then refreshing the shared ObjectDataProvider, so bindings re-read their strings. French
 * detection also checks the product type held in global variables.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using Common.Library;
using _selmeTro.Common.Wpf.Manager;
using _selmeTro.Common.Wpf;
using System.Resources;
using _Application.Resource.Properties;

namespace _Application.Resource
{
    public class CultureResources
    {
        static ObjectDataProvider provider;

        public Properties.Resource GetResourceInstance()
        {
            return new Properties.Resource();
        }
        public static ObjectDataProvider ResourceProvider
        {
            get 
            { 
                // Looked up once and cached; while no WPF Application exists this returns null and
                // tries again on the next call.
                if (provider == null && Application.Current != null) 
                    provider = (ObjectDataProvider)Application.Current.FindResource("ResourcesInstance");

                return provider;
            }
        }

        public static void ChangeCulture(CultureInfo culture)
        {       
            Properties.Resource.Culture = culture;

            // Refresh comes after the culture is set so rebuilt bindings read the new culture.
            ResourceProvider.Refresh();
        }

        public static CultureInfo GetCulture()
        {
           return Properties.Resource.Culture;
        }

        public static System.Boolean IsCultureFrench()
        {
            RegistryEntity entity = (RegistryEntity)GlobalVariableManager.Instance.GetValue(GlobalVariableKeyEnum.UNIVERSAL_MAGICKEY);
            // Free editions are never treated as French, whatever the culture.
            if (entity.MagicDestkop.ProductType == ProductType.FREE)
                return false;

            // Compares only the language part, so "fr-FR" and "fr-CA" both give true.
            if (CultureResources.GetCulture().TwoLetterISOLanguageName == "fr") //on est en francais
                return true;

            return false;
        }
    }
}
