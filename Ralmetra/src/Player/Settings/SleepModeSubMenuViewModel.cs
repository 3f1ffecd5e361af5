using System.Windows.Input;
using Ralmetra.Events.Player;
using Ralmetra.Mobile.Db.Settings.Models;
using Prism.Commands;

namespace Ralmetra.Player.Settings
{
    /// <summary>
    /// The sleep timer's sub-menu: shows the last chosen delay; starting the countdown keeps the
    /// delay picked (a TimeSpan passed to the command) and starts the timer with it.
    /// </summary>
    public class SleepModeSubMenuViewModel : ISleepModeSubMenuViewModel
    {
        private readonly IAudioSettings _settings;

        public SleepModeSubMenuViewModel(IAudioSettings settings)
        {
            _settings = settings ?? throw new ArgumentNullException(nameof(settings));
            StartCountdownCommand = new DelegateCommand<object>(StartCountdown);
        }

        public AudioSubMenuKind Kind => AudioSubMenuKind.SleepMode;

        public ICommand StartCountdownCommand { get; }

        public TimeSpan TimeToSleep => _settings.TimeToSleep;

        private void StartCountdown(object picked)
        {
            if (picked is TimeSpan time)
            {
                _settings.UpdateTimeToSleep(time);
            }
            SleepModeEvents.StartCountdownRequest.Publish(TimeToSleep);
        }
    }
}
