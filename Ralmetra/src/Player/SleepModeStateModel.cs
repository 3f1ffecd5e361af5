using System.Windows.Input;
using Ralmetra.Events.Player;
using Ralmetra.Mobile.Db.Settings;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.IoC;
using Prism.Commands;
using Prism.Mvvm;

namespace Ralmetra.Player;

/// <summary>
/// The sleep timer as the player shows it, following the sleep mode service: whether it counts,
/// the share of the time already counted (0-100) and the time left. The toggle starts the timer
/// with the time set in the audio settings, or stops it.
/// </summary>
public class SleepModeStateModel : BindableBase, ISleepModeStateModel
{
    private readonly IDisposable _subscription;
    private bool _isSleepModeActive;
    private int _progress;
    private TimeSpan _timeLeft;

    public SleepModeStateModel(IContainer container)
    {
        ToggleActiveStateCommand = new DelegateCommand(() =>
        {
            if (IsSleepModeActive)
            {
                SleepModeEvents.StopCountdownRequest.Publish();
            }
            else
            {
                SleepModeEvents.StartCountdownRequest.Publish(container.Resolve<IRealmFactory>().GetRealmRepository<ISettingsRepository>(RealmHolder.Instance).Audio.TimeToSleep);
            }
        });
        _subscription = container.Resolve<ISleepModeService>().SleepModeNotificationStream.Subscribe(Update);
    }

    public bool IsSleepModeActive
    {
        get => _isSleepModeActive;
        private set => SetProperty(ref _isSleepModeActive, value);
    }

    public int Progress
    {
        get => _progress;
        private set => SetProperty(ref _progress, value);
    }

    public TimeSpan TimeLeft
    {
        get => _timeLeft;
        private set => SetProperty(ref _timeLeft, value);
    }

    public ICommand ToggleActiveStateCommand { get; }

    private void Update(SleepModeNotification notification)
    {
        IsSleepModeActive = notification.Status == SleepModeStatus.InProgress;
        TimeLeft = notification.LeftTime;
        var total = notification.TimesCounted + notification.LeftTime.TotalSeconds;
        Progress = IsSleepModeActive && total > 0 ? (int)(notification.TimesCounted * 100 / total) : 0;
    }

    public void Dispose()
    {
        _subscription.Dispose();
    }
}
