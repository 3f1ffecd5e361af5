/*
 * Adds a countdown start command and a TimeToSleep span to the sub-menu contract.
 */
using System.Windows.Input;

namespace Ralmetra.Player.Settings
{
    public interface ISleepModeSubMenuViewModel : ISubMenuViewModel
    {
        ICommand StartCountdownCommand { get; }

        TimeSpan TimeToSleep { get; }
    }
}
