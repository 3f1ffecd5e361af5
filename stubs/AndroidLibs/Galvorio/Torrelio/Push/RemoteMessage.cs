// Stand-in for the Galvorio.Torrelio.Push binding's RemoteMessage: a push message's data, taken from the
// string values of the bundle it is made of.
using System.Collections.Generic;
using Android.OS;

namespace Galvorio.Torrelio.Push
{
	public partial class RemoteMessage : Java.Lang.Object
	{
		public RemoteMessage(Bundle bundle)
		{
			foreach (var key in bundle.KeySet())
			{
				if (bundle.Get(key) is string value)
				{
					DataOfMap[key] = value;
				}
			}
		}

		public IDictionary<string, string> DataOfMap { get; } = new Dictionary<string, string>();
	}
}
