// Stand-in for the Galvorio.Torrelio.Push binding's TorrelioMessageService: the service base that push
// messages are delivered to. No push connection: the host hands a message on as the intent the push
// service sends the app's service (action MESSAGING_EVENT, the message's data as string extras); it is
// handled off the main thread, and the service stops when it has handled its messages.
using Android.App;
using Android.Content;
using Android.OS;

namespace Galvorio.Torrelio.Push
{
	public partial class TorrelioMessageService : Android.App.Service
	{
		public const string ActionMessagingEvent = "com.galvorio.push.action.MESSAGING_EVENT";

		readonly Stubs.PushMessageDelivery _delivery = new Stubs.PushMessageDelivery(ActionMessagingEvent);

		public override IBinder OnBind(Intent intent) => null;

		public virtual void OnMessageReceived(RemoteMessage message) { }

		public virtual void OnNewToken(string token) { }

		public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
		{
			_delivery.Deliver(this, intent, startId, data => OnMessageReceived(new RemoteMessage(data)));
			return StartCommandResult.NotSticky;
		}
	}
}
