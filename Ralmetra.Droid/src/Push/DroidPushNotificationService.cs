/*
 * Turns an incoming push Message into an Android notification whose tap opens the intent chosen
 * for its action type. Show gets that intent from PrepareIntent, and when there is none nothing is
 * posted or tracked. With an icon URL, Glide loads a bitmap into a BitmapStreamTarget, and its one
 * published Option decides whether a large icon is set before posting. Without an icon URL the
 * notification is posted at once. On both paths the shown event is logged right after the path
 * starts, so on the icon path it is sent before the notification appears.
 */
using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using AndroidX.Core.App;
using Bumptech.Glide;
using Bumptech.Glide.Request.Target;
using Bumptech.Glide.Request.Transition;
using Java.Lang;
using Ralmetra.Core.Comm.Push.Content;
using Ralmetra.Droid.Notifications;
using Ralmetra.Mobile.Analytics;
using Ralmetra.Mobile.Common.Data;
using static Ralmetra.Mobile.Common.Events.AnalyticsEvents;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.UI;
using Ralmetra.Properties;
using Optional;
using Optional.Unsafe;


namespace Ralmetra.Droid.Push
{
    public class DroidPushNotificationService : Ralmetra.Push.IPushNotificationService
    {
        private const int DefaultIconSize = 64;
        
        private readonly IAnalyticsClient _analyticsClient;
        private readonly INotificationHelper _notificationHelper;
        private readonly IPushProperties _pushProperties;
        private readonly IScreenInfo _screenInfo;

        private static Context Context => global::Android.App.Application.Context;
        /// <summary>
        /// Gives the icon edge in pixels for Glide's Override; for example a PixelRatio of 2.5
        /// gives (int)(2.5 * 64) = 160, and any fraction is truncated.
        /// </summary>
        private int IconSize => (int) (_screenInfo.PixelRatio * DefaultIconSize);

        public DroidPushNotificationService(IContainer container)
        {
            if (container == null)
            {
                throw new ArgumentNullException(nameof(container));
            }

            _analyticsClient = container.Resolve<IAnalyticsClient>();
            _notificationHelper = container.Resolve<INotificationHelper>();
            _pushProperties = container.Resolve<IPushProperties>();
            _screenInfo = container.Resolve<IScreenInfo>();
        }

        /// <summary>
        /// Maps each action type to an optional tap intent. BookDetails, PurchaseSubscription and
        /// RunSync give None, which makes Show skip the notification, and an action type not listed
        /// here throws.
        /// </summary>
        private static Option<Intent> PrepareIntent(Message message)
        {
            switch (message.ActionType)
            {
                case PushAction.MainScreen:
                    return PrepareMainScreenIntent();
                case PushAction.OpenUrl:
                    return PrepareOpenUrlIntent(message);
                case PushAction.OpenInAppUrl:
                    return PrepareOpenInAppUrlIntent(message);
                case PushAction.BookDetails:
                case PushAction.PurchaseSubscription:
                case PushAction.RunSync:
                    return Option.None<Intent>();
                default:
                    throw new ArgumentOutOfRangeException(nameof(message.ActionType));
            }
        }

        private static Option<Intent> PrepareMainScreenIntent()
        {
            var intent = new Intent(Context, typeof(MainActivity));
            intent.PutExtra("PushAction", "ralmetra.android.main.PUSH_TO_MAIN_SCREEN");
            // A fresh random action makes each intent distinct under Android's intent matching,
            // which ignores extras, so the PendingIntent that Show builds with request code 0 is
            // not matched to an earlier one that carries older extras.
            intent.SetAction(Guid.NewGuid().ToString());
            // SingleTop delivers the intent to a MainActivity already at the top of the stack
            // instead of starting another instance.
            intent.SetFlags(ActivityFlags.SingleTop);
            
            return intent.Some();
        }

        private static Option<Intent> PrepareOpenInAppUrlIntent(Message message)
        {
            // With no parameter there is no URL to open, so this gives no intent and no
            // notification.
            if (string.IsNullOrWhiteSpace(message.ActionParam))
            {
                return Option.None<Intent>();
            }

            var intent = new Intent(Context, typeof(MainActivity));
            intent.PutExtra("PushAction", "ralmetra.android.main.OPEN_APP_URL");
            intent.PutExtra("AppUrlParam", message.ActionParam);
            intent.SetAction(Guid.NewGuid().ToString());
            intent.SetFlags(ActivityFlags.SingleTop);

            return intent.Some();
        }

        private static Option<Intent> PrepareOpenUrlIntent(Message message)
        {
            // Any exception while building the view intent becomes None, so the push is dropped
            // instead of failing Show.
            try
            {
                var intent = new Intent(Intent.ActionView, global::Android.Net.Uri.Parse(message.ActionParam));
                return intent.Some();
            }
            catch (System.Exception)
            {
                return Option.None<Intent>();
            }
        }

        public void Show(Message message, PushTokenType tokenType)
        {
            var intent = PrepareIntent(message);
            intent.MatchSome(i =>
            {
                // OneShot lets the tap intent be sent only once, and Immutable stops the receiving
                // side from changing it.
                var pendingIntent =
                    PendingIntent.GetActivity(Context, 0, i, PendingIntentFlags.OneShot | PendingIntentFlags.Immutable);

                var builder = _notificationHelper.CreatePushNotificationBuilder();
                builder.SetContentTitle(message.Title);
                builder.SetContentText(message.Content);
                builder.SetAutoCancel(true);
                builder.SetExtras(i.Extras);
                builder.SetContentIntent(pendingIntent);

                if (!string.IsNullOrEmpty(message.IconUrl))
                {
                    // On this path the notification is posted after the icon load ends.
                    ShowWhenIconIsLoaded(message, builder);

                    TrackNotificationIsShown(message, tokenType);
                }
                else
                {
                    ShowNotification(builder);

                    TrackNotificationIsShown(message, tokenType);
                }
            });
        }

        /// <summary>
        /// Subscribes before starting the load because the target's subject does not replay. The
        /// handler sets the bitmap as the large icon when one arrived and posts the notification
        /// either way, so a failed load still gives a text-only notification.
        /// </summary>
        private void ShowWhenIconIsLoaded(Message message, NotificationCompat.Builder builder)
        {
            var bitmapStreamTarget = new BitmapStreamTarget();
            bitmapStreamTarget.BitmapStream.Subscribe(bitmapOption =>
            {
                bitmapOption.MatchSome(bitmap => builder.SetLargeIcon(bitmap));

                ShowNotification(builder);
            });

            // Override with a single size asks Glide for a bitmap scaled to IconSize in both width
            // and height.
            Glide.With(Context).AsBitmap()
                .Override(IconSize)
                .Load(message.IconUrl)
                .Into(bitmapStreamTarget);
        }

        /// <summary>
        /// Logs a Shown receipt with the stored registration id, the action type name and
        /// parameter, the title, the content and the token type passed to Show.
        /// </summary>
        private void TrackNotificationIsShown(Message message, PushTokenType tokenType)
        {
            var token = _pushProperties.PushRegistrationId;
            _analyticsClient.LogEvent(new PushReceived(ReceivedPushStatus.Shown, token,
                message.ActionType.ToString(), message.ActionParam, message.Title, message.Content, tokenType));
        }

        private void ShowNotification(NotificationCompat.Builder builder)
        {
            // The id is derived from the current clock ticks cast to int, not from the message, so
            // each call posts under a time-based id.
            var notificationId = (int) DateTime.Now.Ticks;
            _notificationHelper.Notify(notificationId, builder);
        }
    }

    /// <summary>
    /// Glide target that turns one bitmap load into a one-shot observable: the first of ready,
    /// failed or cleared emits an Option and completes the stream.
    /// </summary>
    internal class BitmapStreamTarget : CustomTarget
    {
        /// <summary>
        /// A plain Subject loses values published before anyone subscribes and ignores OnNext after
        /// OnCompleted, so only the first outcome reaches the subscriber.
        /// </summary>
        private readonly Subject<Option<Bitmap>> _subject = new Subject<Option<Bitmap>>();

        public BitmapStreamTarget()
        {
        }

        /// <summary>
        /// Constructor the Xamarin runtime uses when it wraps an existing Java instance.
        /// </summary>
        public BitmapStreamTarget(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public IObservable<Option<Bitmap>> BitmapStream => _subject.AsObservable();

        public override void OnLoadCleared(Drawable placeholder)
        {
            Publish(Option.None<Bitmap>());
        }

        public override void OnLoadFailed(Drawable errorDrawable)
        {
            Publish(Option.None<Bitmap>());
        }

        public override void OnResourceReady(Java.Lang.Object resource, ITransition transition)
        {
            // A resource that is not a Bitmap becomes None, so the notification is posted without
            // a large icon.
            Publish((resource as Bitmap).SomeNotNull());
        }

        private void Publish(Option<Bitmap> result)
        {
            _subject.OnNext(result);
            _subject.OnCompleted();
        }
    }
}
