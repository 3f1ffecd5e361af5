// Stand-in for the Galvorio.Torrelio.Push binding's TorrelioMessageService: the service base that push
// messages and new tokens are delivered to (the host delivers them; no push connection).
using Android.Content;
using Android.OS;

namespace Galvorio.Torrelio.Push
{
	public partial class TorrelioMessageService : Android.App.Service
	{
		public override IBinder OnBind(Intent intent) => null;

		public virtual void OnMessageReceived(RemoteMessage message) { }

		public virtual void OnNewToken(string token) { }
	}
}
