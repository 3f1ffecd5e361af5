/*
 * Sets up the app's notification channels and posts, replaces and cancels notifications through
 * one shared system NotificationManager. Constructing the helper creates the general, playback and
 * push channels on Android O and later. Each builder method starts from the default small icon and
 * a channel id, and callers add content before passing the builder or a built Notification to
 * Notify. The manager is resolved lazily from the application context and shared by every instance
 * and every static method.
 */
using System;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using AndroidX.Core.App;
using Ralmetra.Mobile.Kindle.Notification;
using Ralmetra.Mobile.Localization;
using Optional;
using Optional.Unsafe;

namespace Ralmetra.Droid.Notifications
{
    /// <summary>
    /// Creates notification channels and builds and posts notifications through the system
    /// NotificationManager.
    /// </summary>
    public class NotificationHelper : INotificationHelper, IKindleNotificationHelper
    {
        /// <summary>
        /// Used only as the content title of BuildEmptyNotification, so every empty notification
        /// shows the same fixed title.
        /// </summary>
        private const string DefaultNotificationTitle = "Ralmetra";

        public const string PlaybackChannelId = "ralmetra_playback";
        public const string GeneralChannelId = "ralmetra_general";

        /// <summary>
        /// Kept private, so callers reach the push channel only through
        /// CreatePushNotificationBuilder.
        /// </summary>
        private static string PushChannelId => "ralmetra_push";

        /// <summary>
        /// Shared by the builder methods and BuildEmptyNotification, so all of their notifications
        /// carry the same small icon.
        /// </summary>
        public static int DefaultSmallIconResId => Resource.Drawable.ic_notification;

        private static Context Context => global::Android.App.Application.Context;

        /// <summary>
        /// The first read of this property resolves the Lazy field; on Android O and later that
        /// first read happens during channel creation in the constructor.
        /// </summary>
        private static NotificationManager Manager => NotificationManager.Value;

        public NotificationHelper()
        {
            CreateNotificationChannels();
        }

        /// <summary>
        /// Channels exist only from Android O; before that the channel id on a builder is ignored.
        /// Recreating an existing channel does not change settings the user has edited.
        /// </summary>
        public static void CreateNotificationChannels()
        {
            // Below O nothing is created here, and no channel-only settings such as vibration,
            // lights or lock-screen visibility are applied.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                CreateGeneralChannel();
                CreatePlaybackChannel();
                CreatePushChannel();
            }
        }

        private static void CreateGeneralChannel()
        {
            // Low importance shows the notification without a sound, and vibration and lights are
            // turned off as well.
            var channel = new NotificationChannel(GeneralChannelId, StringResources.NotificationChannelGeneral,
                NotificationImportance.Low);

            channel.EnableVibration(false);
            channel.EnableLights(false);
            Manager.CreateNotificationChannel(channel);
        }

        private static void CreatePlaybackChannel()
        {
            var playbackChannel = new NotificationChannel(PlaybackChannelId, StringResources.NotificationChannelPlayback,
                NotificationImportance.Low);

            playbackChannel.EnableVibration(false);
            playbackChannel.EnableLights(false);
            // Playback notifications show full content on the lock screen.
            playbackChannel.LockscreenVisibility = NotificationVisibility.Public; //the same as VISIBILITY_PUBLIC
            Manager.CreateNotificationChannel(playbackChannel);
        }

        private static void CreatePushChannel()
        {
            // Default importance plays a sound, unlike the two Low channels, and this is the only
            // channel of the three that vibrates.
            var pushChannel = new NotificationChannel(PushChannelId, StringResources.NotificationChannelPush,
                NotificationImportance.Default);

            pushChannel.EnableVibration(true);
            pushChannel.EnableLights(false);
            Manager.CreateNotificationChannel(pushChannel);
        }

        /// <summary>
        /// Posting again with an id that is already shown replaces that notification instead of
        /// adding a second one.
        /// </summary>
        public void Notify(int id, Notification notification)
        {
            Manager.Notify(id, notification);
        }

        private NotificationCompat.Builder CreateNotificationBuilder(string channelId)
        {
            // Only the icon and channel are set, so the caller must add title, text and any
            // intents before posting.
            var builder = new NotificationCompat.Builder(Context);
            builder.SetSmallIcon(DefaultSmallIconResId);
            builder.SetChannelId(channelId);
            return builder;
        }

        public NotificationCompat.Builder CreateGeneralNotificationBuilder()
        {
            var builder = CreateNotificationBuilder(GeneralChannelId);
            // Grouping by the channel id bundles general notifications together.
            builder.SetGroup(GeneralChannelId);
            return builder;
        }

        public NotificationCompat.Builder CreatePushNotificationBuilder()
        {
            // No group is set, so push notifications are not bundled with the general ones.
            return CreateNotificationBuilder(PushChannelId);
        }

        public void Notify(int id, NotificationCompat.Builder builder)
        {
            // The builder is built at post time, so a caller can change and re-post it under the
            // same id to update the notification.
            var notification = builder.Build();
            Manager.Notify(id, notification);
        }

        public void Cancel(int id)
        {
            // Pass the same id that was given to Notify; an id that is not shown changes nothing.
            Manager.Cancel(id);
        }

        /// <summary>
        /// Gives a minimal notification for a channel, for cases where some notification must be
        /// shown before real content exists.
        /// </summary>
        public static Notification BuildEmptyNotification(Context context, string channelId)
        {
            // Unlike the instance methods, this takes the context from the caller instead of using
            // the application context.
            if (context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }

            if (channelId == null)
            {
                throw new ArgumentNullException(nameof(channelId));
            }

            var builder = new NotificationCompat.Builder(context)
                .SetSmallIcon(DefaultSmallIconResId)
                .SetChannelId(channelId)
                .SetContentTitle(DefaultNotificationTitle)
                .SetVisibility(NotificationCompat.VisibilityPublic)
                .SetColorized(true);
            return builder.Build();
        }

        public Option<Bitmap> GetKindleLargeIcon()
        {
            // DecodeResource returns null when the resource cannot be decoded, and SomeNotNull
            // turns that into None.
            return BitmapFactory.DecodeResource(Context.Resources, Resource.Drawable.emptyBooks)
                .SomeNotNull();
        }
        /// <summary>
        /// Resolved on first use, so the application context must be ready by then.
        /// </summary>
        private static readonly Lazy<NotificationManager> NotificationManager = new Lazy<NotificationManager>(() => (NotificationManager)Context.GetSystemService(global::Android.Content.Context.NotificationService));
    }
}
