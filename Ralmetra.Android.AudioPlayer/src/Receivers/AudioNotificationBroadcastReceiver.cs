/*
 * Forwards each of the five notification action broadcasts to AudioService by starting it with an
 * intent that carries the same action string. Because the receiver is not exported, other apps
 * cannot send to it.
 */
using Android.Content;
using Ralmetra.Core.AudioPlayer.Services;
using Ralmetra.Mobile.IoC;
using Ralmetra.Android.AudioPlayer.Services;
using Android.App;

namespace Ralmetra.Android.AudioPlayer.Receivers
{
    [BroadcastReceiver(Name = "ralmetra.android.audioplayer.AudioNotificationBroadcastReceiver", Enabled = true, Exported = false)]
    [IntentFilter(new[] { "action_pause",
        "action_play",
        "action_next",
        "action_previous",
        "action_stop" })]
    public class AudioNotificationBroadcastReceiver : BroadcastReceiver
    {
        string Tag => GetType().ToString();

        // Resolved from the IoC container again on every access, not cached.
        ILogService LogService => IoCContainer.Instance.Resolve<ILogService>();

        public override void OnReceive(Context context, Intent intent)
        {
            LogService.Debug(Tag, "OnReceive started");

            // A null intent is ignored after the first log line, and no service is started.
            if (intent is null)
            {
                return;
            }

            LogService.Debug(Tag, "OnReceive action=" + intent?.Action);
            // The intent is built with the application context but started through the receiver's
            // context.
            Intent startService = new Intent(global::Android.App.Application.Context, typeof(AudioService));
            startService.SetAction(intent?.Action);
            context.StartService(startService);
        }
    }
}
