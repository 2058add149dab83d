/*
 * Describes a ribbon group: its caption, its buttons, and an icon path taken from the first
 * button, together with the icon size that goes with it. Reading ImagePath is what sets ImageSize,
 * so the size is only current after the path has been read.
 */
using Elvedex.Common.Collection;
using System.Linq;
using Elvedex.SYRELIN.Controls.Controls;
using Telerik.Windows.Controls;

namespace Elvedex.SYRELIN.Application.ViewModel.Ribbon
{
    public class GroupViewModel : ViewModelBase
    {
        private string _text;
        private ImageSize _imageSize;
        private const string _defaultImagePath = "RibbonCollapsed";
        public GroupViewModel()
        {
            Buttons = new ObservableCollection<object>();
        }

        public ObservableCollection<object> Buttons { get; }

        public string Text
        {
            get => _text;
            set
            {
                if (_text == value)
                {
                    return;
                }

                _text = value;
                OnPropertyChanged(nameof(Text));
            }
        }
        public string ImagePath
        {
            get
            {
                // ImageSize is reset on every read and raised to Large only for a command group,
                // so each read of ImagePath raises at least one ImageSize change.
                ImageSize = ImageSize.Default;

                if (Buttons == null || !Buttons.Any())
                {
                    return _defaultImagePath;
                }
                if (Buttons.FirstOrDefault() is CommandViewModel)
                {
                    // The command's path is returned as is, even when it is null.
                    return (Buttons.FirstOrDefault() as CommandViewModel)?.ImagePath;
                }

                if (Buttons.FirstOrDefault() is CommandGroupViewModel)
                {
                    ImageSize = ImageSize.Large;
                    var group = Buttons.FirstOrDefault() as CommandGroupViewModel;
                    // The group's first item is used when it is a command; an empty group or a
                    // first item that is not a command falls back to the default name.
                    return (group?.Items.FirstOrDefault() as CommandViewModel)?.ImagePath ?? _defaultImagePath;
                }

                return _defaultImagePath;
            }
        }

        public ImageSize ImageSize
        {
            get => _imageSize;
            private set
            {
                _imageSize = value;
                OnPropertyChanged("ImageSize");
            }
        }
    }
}
