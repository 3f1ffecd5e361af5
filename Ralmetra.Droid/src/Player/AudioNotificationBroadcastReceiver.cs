/*
 * Relays media-notification button taps to the playback service. Each broadcast received is
 * rewritten as an explicit intent to AudioService with the same action and extras, then started as
 * a foreground service so that AudioService handles the command.
 */
using Android.App;
using Android.Content;
using AndroidX.Core.Content;
using Ralmetra.Core.Utils.Client.Extensions;

namespace Ralmetra.Droid.Player
{
    [BroadcastReceiver(Name = "ralmetra.player.AudioNotificationBroadcastReceiver", Exported = false, Enabled = true)]
    [IntentFilter(new[] { 
        "action_pause", 
        "action_play", 
        "action_next", 
        "action_previous", 
        "action_stop",
        "action_jump_forward",
        "action_jump_backward"})]

    public class AudioNotificationBroadcastReceiver : BroadcastReceiver
    {
        public override void OnReceive(Context context, Intent intent)
        {
            "AudioNotificationBroadcastReceiver".LogDebug("OnReceive started");
            if (intent is null)
                return;
           
            "AudioNotificationBroadcastReceiver".LogDebug("OnReceive action=" + intent.Action);
            var playbackServiceIntent = new Intent(Application.Context, typeof(AudioService));
            playbackServiceIntent.SetAction(intent.Action);
            playbackServiceIntent.PutExtras(intent); // extras forwarded
            // On newer Android versions, a service started this way must promote itself to the
            // foreground within a short time limit.
            ContextCompat.StartForegroundService(context, playbackServiceIntent);
        }
    }
}
