// Stand-in for Xamarin.Firebase.Messaging's Firebase.Messaging.FirebaseMessagingService: the service base
// that push messages and new tokens are delivered to (the host delivers them; no Firebase connection).
using Android.Content;
using Android.OS;

namespace Firebase.Messaging
{
	public partial class FirebaseMessagingService : Android.App.Service
	{
		public override IBinder OnBind(Intent intent) => null;

		public virtual void OnMessageReceived(RemoteMessage message) { }

		public virtual void OnNewToken(string token) { }
	}
}
