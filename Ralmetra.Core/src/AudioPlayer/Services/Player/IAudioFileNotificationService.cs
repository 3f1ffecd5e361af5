/*
 * Exposes an observable stream of AudioFileEvent values about audio file changes.
 */
using System;

namespace Ralmetra.Core.AudioPlayer.Services.Player
{
    public interface IAudioFileNotificationService
    {
        IObservable<AudioFileEvent> AudioFileChangesStream { get; }
    }
}
