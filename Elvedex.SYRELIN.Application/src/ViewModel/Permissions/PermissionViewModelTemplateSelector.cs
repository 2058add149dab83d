/*
 * Chooses a data template per permission view model: ReadWritePermissionViewModel items get the
 * read-write template.
 */
using System.Windows;
using System.Windows.Controls;

namespace Elvedex.SYRELIN.Application.ViewModel.Permissions
{
    public class PermissionViewModelTemplateSelector : DataTemplateSelector
    {
        public DataTemplate ReadWritePermissionViewModel { get; set; }
        
        public DataTemplate AccessDenyPermissionViewModel { get; set; }
        
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (item is ReadWritePermissionViewModel)
            {
                return ReadWritePermissionViewModel;
            }
            // Any other item, null included, falls back to the access-deny template.
            return AccessDenyPermissionViewModel;
        }
    }
}
