// Part of the push services' stand-ins (Firebase.Messaging.FirebaseMessagingService and the Galvorio
// TorrelioMessageService): the message intent the push service sends the app's service is handled off
// the main thread, as those libraries do, and the service stops once it has handled every message.
using System;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;

namespace Stubs
{
	internal sealed class PushMessageDelivery
	{
		readonly string _action;
		int _pending;

		public PushMessageDelivery(string action) => _action = action;

		/// <summary>Hands the message data of an intent with the push action to the handler; other intents: nothing.</summary>
		public void Deliver(Android.App.Service service, Intent intent, int startId, Action<Bundle> handle)
		{
			if (intent?.Action != _action)
			{
				return;
			}

			Interlocked.Increment(ref _pending);
			var data = intent.Extras ?? new Bundle();
			Task.Run(() =>
			{
				try
				{
					handle(data);
				}
				finally
				{
					if (Interlocked.Decrement(ref _pending) == 0)
					{
						service.StopSelf(startId);
					}
				}
			});
		}
	}
}
