/*
 * Exposes bindable sleep-mode state, made of an active flag, an integer progress and the time
 * left, plus a toggle command. The model is disposable.
 */
using System.ComponentModel;
using System.Windows.Input;

namespace Ralmetra.Player
{
    public interface ISleepModeStateModel : IDisposable, INotifyPropertyChanged
    {
        bool IsSleepModeActive { get; }
        int Progress { get; }
        TimeSpan TimeLeft { get; }

        ICommand ToggleActiveStateCommand { get; }
    }
}
