using Android.App;
using Android.Content;

namespace Ralmetra.Droid.Player
{
    /// <summary>
    /// AndroidX's media button receiver declared in the app's manifest, as the library asks: the
    /// system's media button broadcast (a headset's button while no session plays) reaches it, and
    /// it hands the key on to AudioService's media session. AudioService's session names it as its
    /// media button receiver.
    /// </summary>
    [BroadcastReceiver(Name = "ralmetra.player.MediaButtonReceiver", Exported = true, Enabled = true)]
    [IntentFilter(new[] { Intent.ActionMediaButton })]
    public class MediaButtonReceiver : AndroidX.Media.Session.MediaButtonReceiver
    {
    }
}
