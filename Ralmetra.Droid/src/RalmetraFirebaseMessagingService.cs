/*
 * Receives Firebase Cloud Messaging events as an Android service and passes them on to the app's
 * push service. OnCreate prepares the container, starts app initialization as a task and resolves
 * the push service. Each incoming message waits for that task before its JSON payload is parsed
 * and handed over. New tokens are forwarded directly, without waiting, and invalid JSON is
 * recorded as an analytics event.
 */
using Android.App;
using Firebase.Messaging;
using Ralmetra.Core.Comm.Push.Content;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Mobile.Common;
using Ralmetra.Mobile.Common.Data;
using static Ralmetra.Mobile.Common.Events.AnalyticsEvents;
using Ralmetra.Mobile.IoC;
using Ralmetra.Properties;
using Ralmetra.Push;
using Newtonsoft.Json;
using Optional;
using System;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;


namespace Ralmetra.Droid {
    [Service(
        Exported = false,
        Name = "ralmetra.droid.RalmetraFirebaseMessagingService")]
    [IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
    public class RalmetraFirebaseMessagingService : FirebaseMessagingService {
        private const string JsonKey = "json";
        private Option<IPushService> _pushService;
        // Completes once app initialization has run. If initialization faulted, Wait in
        // OnMessageReceived throws.
        private System.Threading.Tasks.Task _appInit;

        // The container has to be set up before resolving, because the service can start without
        // the app's normal startup; the app is initialized (its database, the push properties) as
        // the other services do, and each message waits for that. If resolving fails, the error is
        // reported and _pushService stays empty, so later messages and tokens are dropped.
        public override void OnCreate() {
            Native.DroidContainerIniter.InitContainer();
            _appInit = IoCContainer.Instance.Resolve<Mobile.Platform.IAppIniter>().Init().RunInTask().ToTask();
            try {
                _pushService = IoCContainer.Instance.Resolve<IPushService>().Some();
            } catch (Exception e) {
                this.LogReport(new Exceptions.DroidPushServiceException(e), "Unable to resolve PushService");
            }
            base.OnCreate();
        }

        public override void OnMessageReceived(RemoteMessage msg) {
            this.LogDebug($"{nameof(OnMessageReceived)} started");
            // Blocks the message thread until app initialization finishes, so no message is parsed
            // or forwarded before then.
            _appInit.Wait();
            // A missing data map, a missing "json" key, a null deserialization result or a
            // JsonException each leave message empty. Only the JsonException case is tracked as
            // invalid JSON.
            var messageData = msg.Data.SomeNotNull();
            var jsonData = messageData.Filter(data => data.ContainsKey(JsonKey));
            var json = jsonData.Map(data => data[JsonKey]);
            var message = json.FlatMap<Message>(payload => {
                try {
                    return JsonConvert.DeserializeObject<Message>(payload).SomeNotNull();
                } catch (JsonException e) {
                    this.LogDebug($"{nameof(OnMessageReceived)} exception: {e}");
                    TrackInvalidJson();
                    return Option.None<Message>();
                }
            });
            // The push service call is lifted into an Option and applied first to the push service
            // option and then to the message option.
            var handler = ((Action<IPushService, Message>)((pushService, m) => pushService.OnMessageReceived(m, PushTokenType.Fcm))).ToFunc().Some();
            handler.Apply(_pushService).Apply(message);
            this.LogDebug($"{nameof(OnMessageReceived)} finished");
        }

        // Errors here are only logged, so tracking cannot stop message handling.
        private void TrackInvalidJson() {
            try {
                var pushProperties = IoCContainer.Instance.Resolve<IPushProperties>();
                var id = pushProperties.PushRegistrationId;
                var analytics = DroidAnalyticsClient.Instance;
                // Init sets up Firebase on the shared client, so the event reaches Firebase and
                // not only the base client.
                analytics.Init(ApplicationContext);
                analytics.LogEvent(new PushReceived(ReceivedPushStatus.InvalidJson, id, PushTokenType.Fcm));
            } catch (Exception e) {
                this.LogDebug($"{nameof(TrackInvalidJson)} exception: {e}");
            }
        }

        public override void OnNewToken(string token) {
            this.LogDebug($"{nameof(OnNewToken)} started");
            // Token status is published as false before the new token reaches the push service.
            // With no push service resolved, the token is dropped.
            Mobile.Common.Events.PushEvents.TokenStatusEvent.Publish(false);
            _pushService.MatchSome(pushService => {
                pushService.OnNewToken(token, PushTokenType.Fcm);
            });
            this.LogDebug($"{nameof(OnNewToken)} finished");
        }
    }
}
