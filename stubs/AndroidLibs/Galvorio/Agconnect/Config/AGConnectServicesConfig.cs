// Stand-in for the Galvorio.Agconnect.Config binding's AGConnectServicesConfig: the services configuration
// of an app, which keeps the configuration files overlaid on it (nothing here reads a value from them).
using System.Collections.Generic;
using Android.Content;

namespace Galvorio.Agconnect.Config
{
	public partial class AGConnectServicesConfig : Java.Lang.Object
	{
		static AGConnectServicesConfig _instance;

		readonly List<LazyInputStream> _overlays = new List<LazyInputStream>();

		AGConnectServicesConfig() { }

		public static AGConnectServicesConfig FromContext(Context context) => _instance ??= new AGConnectServicesConfig();

		public IReadOnlyList<LazyInputStream> Overlays => _overlays;

		public void OverlayWith(LazyInputStream input) => _overlays.Add(input);
	}
}
