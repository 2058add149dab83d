/*
 * Holds a fixed palette of six solid brushes for colouring user avatars.
 */
using System.Collections.Generic;
using System.Windows.Media;

namespace Elvedex.SYRELIN.Application.ViewModel.Chat
{
    public static class UserAvatarColors
    {
        /// <summary>
        /// Readonly fixes only the reference; the list and its unfrozen brushes can still be
        /// changed by any caller.
        /// </summary>
        public static readonly List<SolidColorBrush> Palette = new List<SolidColorBrush>
        {
            new SolidColorBrush(Color.FromRgb(0, 145, 234)),
            new SolidColorBrush(Color.FromRgb(242, 140, 133)),
            new SolidColorBrush(Color.FromRgb(255, 152, 0)),
            new SolidColorBrush(Color.FromRgb(244, 66, 52)),
            new SolidColorBrush(Color.FromRgb(255, 216, 0)),
            new SolidColorBrush(Color.FromRgb(140, 194, 74))
        };
    }
}
