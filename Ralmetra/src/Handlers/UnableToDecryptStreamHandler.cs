/*
 * Reports audio streams that can't be decrypted, through a lazily created shared instance.
 */
using System;
using Ralmetra.Core.AudioPlayer.Events;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Core.Utils.Client.Extensions;

namespace Ralmetra.Handlers
{
    public class UnableToDecryptStreamHandler : EventsHubHandler<AudioDecoderEvents.UnableToDecryptStream>
    {
        private static readonly Lazy<IHandleEvent<AudioDecoderEvents.UnableToDecryptStream>> LazyInstance =
            new Lazy<IHandleEvent<AudioDecoderEvents.UnableToDecryptStream>>(() => new UnableToDecryptStreamHandler());


        public static IHandleEvent<AudioDecoderEvents.UnableToDecryptStream> Instance => LazyInstance.Value;

        protected override void Handle(AudioDecoderEvents.UnableToDecryptStream @event)
        {
            // Reports the event's exception together with a fixed message.
            this.LogReport(@event.Exception, "Unable to decrypt audio stream");
        }

        /// <summary>
        /// The base class is given SchedulerKind.TaskPool.
        /// </summary>
        public UnableToDecryptStreamHandler() : base(SchedulerKind.TaskPool)
        {
        }
    }
}
