// Stand-in for Xamarin.GooglePlayServices.Basement's Android.Gms.Common.ConnectionResult codes.
namespace Android.Gms.Common
{
	public partial class ConnectionResult : Java.Lang.Object
	{
		public const int Success = 0;
		public const int ServiceMissing = 1;
	}
}
