using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace Ralmetra.Core.AudioPlayer.Services.Player
{
    /// <summary>
    /// One channel between the downloads, which report that a file of an audio list became ready
    /// or not ready (the controller side), and the player, which listens (the service side).
    /// </summary>
    public class AudioFileNotificationService : IAudioFileNotificationService, IAudioFileNotificationController
    {
        private readonly Subject<AudioFileEvent> _changes = new Subject<AudioFileEvent>();

        public IObservable<AudioFileEvent> AudioFileChangesStream => _changes.AsObservable();

        public void AudioFileChanged(long audioId, int fileIndex, AudioFileChangeType changeType)
        {
            _changes.OnNext(new AudioFileEvent(audioId, fileIndex, changeType));
        }
    }
}
