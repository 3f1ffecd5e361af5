/*
 * Disposable theme picker listing selectable UITheme modes, with a command for the chosen mode.
 */
using System.Windows.Input;
using Ralmetra.Controls;
using Ralmetra.Mobile.Common.Data;

namespace Ralmetra.MainMenu.Settings
{
    public interface IChangeThemeViewModel : IDisposable
    {
        IEnumerable<SelectableItem<UITheme>> Modes { get; }

        ICommand ModeSelectedCommand { get; }
    }
}
