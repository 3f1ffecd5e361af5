/*
 * Defines a payload-free event signalling that the current audio file changed. Publish sends the
 * same shared instance through EventsHub each time.
 */
using Ralmetra.Core.AudioPlayer.Model;
using Ralmetra.Core.AudioPlayer.Services.Player;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Core.Utils.Client.Extensions;
using System.Linq.Expressions;

namespace Ralmetra.Core.AudioPlayer.Services.Player;

public static class AudioListEvents
{
    public class CurrentAudioFileChanged
    {
        private static readonly CurrentAudioFileChanged Instance = new();

        private CurrentAudioFileChanged()
        {
        }

        public static void Publish()
        {
            EventsHub.Publish(Instance);
        }
    }
}
