// Stand-in for Xamarin.Firebase.Messaging's Firebase.Messaging.FirebaseMessagingService: the service base
// that push messages are delivered to. No Firebase connection: the host hands a message on as the intent
// Firebase sends the app's service (action MESSAGING_EVENT, the message's data as string extras); it is
// handled off the main thread, as Firebase does, and the service stops when it has handled its messages.
using Android.App;
using Android.Content;
using Android.OS;

namespace Firebase.Messaging
{
	public partial class FirebaseMessagingService : Android.App.Service
	{
		public const string ActionMessagingEvent = "com.google.firebase.MESSAGING_EVENT";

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
