/*
 * Picks the display template per item: category view models get "CategoryDatatemplate", any other
 * non-null item gets "PeopleDatatemplate", looked up from the container's resources.
 */
using System.Windows;
using System.Windows.Controls;
using People.ViewModels;

namespace People.Views
{
    internal class PeopleTemplateSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            var parentItem = container as FrameworkElement;
            // A null item, or a container that isn't a FrameworkElement, gets no template.
            if (parentItem != null && item != null)
            {
                if (item is PeopleCategoryViewModel)
                {
                    // FindResource walks up the element tree to application resources and throws
                    // if the key is absent.
                    return parentItem.FindResource("CategoryDatatemplate") as DataTemplate;
                }
                return parentItem.FindResource("PeopleDatatemplate") as DataTemplate;
            }
            return null;
        }
    }
}
