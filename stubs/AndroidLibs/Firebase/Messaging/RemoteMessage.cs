// Stand-in for Xamarin.Firebase.Messaging's Firebase.Messaging.RemoteMessage: a push message's data, taken
// from the string values of the bundle it is made of.
using System.Collections.Generic;
using Android.OS;

namespace Firebase.Messaging
{
	public partial class RemoteMessage : Java.Lang.Object
	{
		public RemoteMessage(Bundle bundle)
		{
			foreach (var key in bundle.KeySet())
			{
				if (bundle.Get(key) is string value)
				{
					Data[key] = value;
				}
			}
		}

		public IDictionary<string, string> Data { get; } = new Dictionary<string, string>();
	}
}
