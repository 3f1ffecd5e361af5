// Stand-in for Xamarin.GooglePlayServices.Base's Android.Gms.Common.GoogleApiAvailability: this machine
// has no Google Play services, so they are reported missing.
using Android.Content;

namespace Android.Gms.Common
{
	public partial class GoogleApiAvailability : Java.Lang.Object
	{
		GoogleApiAvailability() { }

		public static GoogleApiAvailability Instance { get; } = new GoogleApiAvailability();

		public int IsGooglePlayServicesAvailable(Context context) => ConnectionResult.ServiceMissing;
	}
}
