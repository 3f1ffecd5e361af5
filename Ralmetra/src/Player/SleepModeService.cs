using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Ralmetra.Core.AudioPlayer.Events;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Events.Player;
using Ralmetra.Mobile.Db.Settings;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.IoC;

namespace Ralmetra.Player;

/// <summary>
/// The sleep timer: a start request counts the given time down second by second; at zero the
/// playback pauses and CountdownFinished is published. The end of the audiobook finishes the
/// count the same way (CountdownFinished, even with no count running); a stop request or a
/// cleared playback stop it. Every subscriber gets the latest state first.
/// </summary>
public class SleepModeService : ISleepModeService
{
    private static readonly TimeSpan Tick = TimeSpan.FromSeconds(1);

    private readonly IContainer _container;
    private readonly BehaviorSubject<SleepModeNotification> _notifications;
    private readonly SerialDisposable _countdown = new SerialDisposable();
    private readonly CompositeDisposable _subscriptions = new CompositeDisposable();

    public SleepModeService(IContainer container)
    {
        _container = container;
        _notifications = new BehaviorSubject<SleepModeNotification>(
            SleepModeNotification.CountingStopped(0, DefaultTimeToSleep));
        _subscriptions.Add(EventsHub.EventsStream<SleepModeEvents.StartCountdownRequest>()
            .Subscribe(request => StartCountdown(request.Time)));
        _subscriptions.Add(EventsHub.EventsStream<SleepModeEvents.StopCountdownRequest>()
            .Subscribe(_ => StopCountdown()));
        _subscriptions.Add(EventsHub.EventsStream<AudioPositionEvents.AudioEnded>()
            .Subscribe(_ => FinishCountdown()));
        _subscriptions.Add(EventsHub.EventsStream<PlaybackEvents.PlaybackCleared>()
            .Subscribe(_ => StopCountdown()));
        _subscriptions.Add(_countdown);
    }

    public IObservable<SleepModeNotification> SleepModeNotificationStream => _notifications.AsObservable();

    private TimeSpan DefaultTimeToSleep => _container.Resolve<IRealmFactory>().UseRepository<ISettingsRepository, TimeSpan>(settings => settings.Audio.TimeToSleep);

    private void StartCountdown(TimeSpan time)
    {
        _notifications.OnNext(SleepModeNotification.CountingInProgress(0, time));
        _countdown.Disposable = Observable.Interval(Tick)
            .Select(ticks => (int)ticks + 1)
            .Subscribe(counted =>
            {
                var left = time - TimeSpan.FromTicks(Tick.Ticks * counted);
                if (left > TimeSpan.Zero)
                {
                    _notifications.OnNext(SleepModeNotification.CountingInProgress(counted, left));
                    return;
                }
                StopCountdown();
                var playback = _container.Resolve<IRalmetraPlaybackService>();
                if (playback.IsPlaying())
                {
                    playback.Pause();
                }
                SleepModeEvents.CountdownFinished.Publish();
            });
    }

    private void FinishCountdown()
    {
        StopCountdown();
        SleepModeEvents.CountdownFinished.Publish();
    }

    private void StopCountdown()
    {
        _countdown.Disposable = Disposable.Empty;
        _notifications.OnNext(SleepModeNotification.CountingStopped(_notifications.Value.TimesCounted, DefaultTimeToSleep));
    }

    public void Dispose()
    {
        _subscriptions.Dispose();
        _notifications.OnCompleted();
    }
}
