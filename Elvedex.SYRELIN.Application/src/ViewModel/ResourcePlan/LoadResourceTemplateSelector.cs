/*
 * Chooses the data template for load tree items. Group nodes get GroupTemplate; any other item,
 * null included, gets ResourceTemplate.
 */
using System.Windows;
using System.Windows.Controls;

namespace Elvedex.SYRELIN.Application.ViewModel.ResourcePlan
{
    internal class LoadResourceTemplateSelector : DataTemplateSelector
    {
        public DataTemplate GroupTemplate { get; set; }
        public DataTemplate ResourceTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (item is LoadGroupAllPlans)
                return GroupTemplate;

            return ResourceTemplate;
        }
    }
}
