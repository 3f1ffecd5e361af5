/*
 * Sleep mode streams: timer notification values, and a Unit stream that carries no data, only the
 * event.
 */
using System;
using System.Reactive;

namespace Ralmetra.Mobile.AudioPlayer.SleepMode
{
    public interface IAudiobookSleepModeService
    {
        IObservable<SleepModeTimerNotification> AudioSleepModeSettings { get; }
        IObservable<Unit> SleepModeTimerStream { get; }
    }
}
