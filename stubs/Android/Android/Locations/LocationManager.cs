// Stand-in for Mono.Android's Android.Locations (LocationManager, Criteria, Accuracy, Location, Geocoder, Address):
// this device has no location provider, so no provider matches a criteria, there is no last known location, and
// the geocoder finds no address.
using System.Collections.Generic;

namespace Android.Locations
{
	public class LocationManager : Java.Lang.Object
	{
		public IList<string> AllProviders => new List<string>();

		public string GetBestProvider(Criteria criteria, bool enabledOnly) => null;

		public Location GetLastKnownLocation(string provider) => null;
	}

	public enum Accuracy
	{
		NoRequirement = 0,
		Fine = 1,
		Coarse = 2,
	}

	public class Criteria : Java.Lang.Object
	{
		public Accuracy Accuracy { get; set; }
		public bool AltitudeRequired { get; set; }
		public bool BearingRequired { get; set; }
		public bool CostAllowed { get; set; }
		public Accuracy HorizontalAccuracy { get; set; }
		public Accuracy VerticalAccuracy { get; set; }
	}

	public class Location : Java.Lang.Object
	{
		public Location(string provider) { Provider = provider; }

		public string Provider { get; }
		public double Latitude { get; set; }
		public double Longitude { get; set; }
	}

	public class Geocoder : Java.Lang.Object
	{
		public Geocoder(Android.Content.Context context, Java.Util.Locale locale) { }

		public IList<Address> GetFromLocation(double latitude, double longitude, int maxResults) => new List<Address>();
	}

	public class Address : Java.Lang.Object
	{
		public Address(Java.Util.Locale locale) { }

		public string CountryCode { get; set; }
	}
}
