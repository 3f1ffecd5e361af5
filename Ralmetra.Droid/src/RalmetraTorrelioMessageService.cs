/*
 * Receives push messages and token changes from the Torrelio push service and hands them to the
 * app's push service. Each received message waits for app initialization, takes the "json" entry
 * from the data map, deserializes it into a Message and passes it on. Bad JSON is logged and
 * reported as an analytics event instead of being delivered. A new token first publishes false on
 * the token status event, then is forwarded to the push service.
 */
using System;
using Android.App;
using Galvorio.Torrelio.Push;
using Ralmetra.Core.Comm.Push.Content;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Droid.Native;
using Ralmetra.Mobile.Common.Data;
using Ralmetra.Mobile.Common.Events;
using static Ralmetra.Mobile.Common.Events.AnalyticsEvents;
using Ralmetra.Mobile.IoC;
using Ralmetra.Properties;
using Ralmetra.Push;
using Newtonsoft.Json;
using Optional;
using Optional.Collections;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;

namespace Ralmetra.Droid;

[Service(Name = "ralmetra.droid.RalmetraTorrelioMessageService", Exported = false)]
[IntentFilter(new[] { "com.galvorio.push.action.MESSAGING_EVENT" })]
public class RalmetraTorrelioMessageService : TorrelioMessageService
{
    private const string JsonKey = "json";
    // Set in OnCreate; OnMessageReceived blocks on it.
    private System.Threading.Tasks.Task _appInit;

    // The container is set up before the base runs, because the callbacks below resolve services
    // from it; the app is initialized (its database, the push properties) as the other services do,
    // and each message waits for that.
    public override void OnCreate()
    {
        DroidContainerIniter.InitContainer();
        _appInit = IoCContainer.Instance.Resolve<Mobile.Platform.IAppIniter>().Init().RunInTask().ToTask();
        base.OnCreate();
    }

    public override void OnMessageReceived(RemoteMessage msg)
    {
        this.LogDebug("OnMessageReceived started");
        // Blocks the callback thread until initialization has finished; a faulted init makes Wait
        // throw here.
        _appInit.Wait();

        // No data map or no "json" key yields none, and nothing is delivered.
        var payload = msg.DataOfMap
                         .SomeNotNull()
                         .Filter(data => data.ContainsKey(JsonKey))
                         .Map(data => data[JsonKey]);

        // FlatMap drops the message when deserialization also yields none.
        var message = payload.FlatMap(SerializeMessage);

        message.MatchSome(m =>
        {
            var pushService = IoCContainer.Instance.Resolve<IPushService>();
            pushService.OnMessageReceived(m, PushTokenType.Galvorio);
        });

        this.LogDebug("OnMessageReceived finished");
    }

    private void TrackInvalidJson()
    {
        try
        {
            var pushToken = IoCContainer.Instance.Resolve<IPushProperties>().PushRegistrationId;
            var client = DroidAnalyticsClient.Instance;
            // The analytics client is initialized with the application context before logging,
            // since this may run without the app's UI having started.
            client.Init(ApplicationContext);
            client.LogEvent(new PushReceived(ReceivedPushStatus.InvalidJson, pushToken, PushTokenType.Galvorio));
        }
        catch (Exception ex)
        {
            this.LogDebug($"{nameof(TrackInvalidJson)} exception: {ex}");
        }
    }

    public override void OnNewToken(string token)
    {
        this.LogDebug("OnNewToken started");
        base.OnNewToken(token);
        PushEvents.TokenStatusEvent.Publish(false);
        var pushService = IoCContainer.Instance.Resolve<IPushService>();
        pushService.OnNewToken(token, PushTokenType.Galvorio);
        this.LogDebug("OnNewToken finished");
    }

    private Option<Message> SerializeMessage(string payload)
    {
        try
        {
            // A payload of JSON null deserializes to null and becomes none; only JsonException is
            // caught, other exceptions propagate.
            return JsonConvert.DeserializeObject<Message>(payload).SomeNotNull();
        }
        catch (JsonException e)
        {
            this.LogDebug($"{nameof(OnMessageReceived)} exception: {e}");
            TrackInvalidJson();
            return Option.None<Message>();
        }
    }
}
