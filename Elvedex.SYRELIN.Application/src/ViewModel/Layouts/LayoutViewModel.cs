using System;
using Elvedex.SYRELIN.Data.Models.Layouts;

namespace Elvedex.SYRELIN.Application.ViewModel.Layouts
{
    /// <summary>
    /// One row of the layouts dialog.
    /// </summary>
    public class LayoutViewModel : BaseViewModel
    {
        public LayoutViewModel(Layout model)
        {
            Model = model;
        }

        public Layout Model { get; }

        public string Name => Model.Name;

        public bool IsLocal => Model.IsLocal;

        public bool IsDefault => Model.IsDefault;

        public DateTime? CreationTime => Model.CreationTime;

        public DateTime? ModificationTime => Model.ModificationTime;

        /// <summary>
        /// Layouts are grouped by where they are kept: the default one, the user's own (local)
        /// ones and the global ones shared through the server.
        /// </summary>
        public string Group => IsDefault
            ? Ru.SYRELIN.Localization.Properties.Resources.DefaultLayout
            : (IsLocal ? Ru.SYRELIN.Localization.Properties.Resources.LocalLayouts : Ru.SYRELIN.Localization.Properties.Resources.GlobalLayouts);

        public void RaiseChanged()
        {
            OnPropertyChanged(nameof(ModificationTime));
        }
    }
}
