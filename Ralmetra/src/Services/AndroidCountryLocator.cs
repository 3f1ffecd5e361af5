/*
 * Works out the device country from three Android sources: the telephony network ISO code, the
 * geocoded last known location and the default Java locale, each mapped through
 * CountryConvert.FromISOCode. The two service-based lookups check runtime permissions and turn any
 * exception into Country.Unknown, so DetectDeviceCountry can always fall through to the next
 * source instead of failing. The context given to the constructor is kept and used for permission
 * checks, system services and the Geocoder.
 */
using Android;
using Android.OS;
using Android.Support.V4.Content;
using Android.Telephony;
using Ralmetra.Mobile.I18n;
using System;
using Java.Util;
using Locale = global::Java.Util.Locale;

namespace Ralmetra.Services
{
    public class AndroidCountryLocator : BaseCountryLocator
    {
        /// <summary>
        /// Needed by every lookup except the locale one; it is held for the locator's whole
        /// lifetime.
        /// </summary>
        private readonly global::Android.Content.Context _context;

        public AndroidCountryLocator(global::Android.Content.Context context)
        {
            _context = context;
        }

        /// <summary>
        /// Uses the country of the network the phone is registered on. Missing permission or any
        /// error gives Unknown.
        /// </summary>
        private Country DetectCountryFromMCC()
        {
            try
            {
                // Only an explicit Denied is treated as missing; other results go on.
                if (ContextCompat.CheckSelfPermission(_context, Manifest.Permission.ReadPhoneState) == global::Android.Content.PM.Permission.Denied)
                {
                    return Country.Unknown;
                }

                // The using block disposes the TelephonyManager wrapper once the ISO code has been
                // read.
                using (var service = (TelephonyManager) _context.GetSystemService(global::Android.Content.Context.TelephonyService))
                {
                    return CountryConvert.FromISOCode(service.NetworkCountryIso);
                }
            }
            catch (Exception)
            {
                return Country.Unknown;
            }
        }

        private Country DetectCountryFromLocation()
        {
            try
            {
                // As with phone state, only an explicit Denied stops the lookup here.
                if (ContextCompat.CheckSelfPermission(_context, Manifest.Permission.AccessCoarseLocation) == global::Android.Content.PM.Permission.Denied)
                {
                    return Country.Unknown;
                }

                var locationManager = (global::Android.Locations.LocationManager)_context.GetSystemService(global::Android.Content.Context.LocationService);

                // Coarse accuracy with cost allowed lets network-based providers qualify, not only
                // GPS.
                var criteria = new global::Android.Locations.Criteria
                {
                    Accuracy = global::Android.Locations.Accuracy.Coarse,
                    AltitudeRequired = false,
                    BearingRequired = false,
                    CostAllowed = true,
                    HorizontalAccuracy = global::Android.Locations.Accuracy.Coarse,
                    VerticalAccuracy = global::Android.Locations.Accuracy.Coarse
                };
                
                // Only enabled providers are considered; null means none matches.
                string provider = locationManager.GetBestProvider(criteria, true);

                if (provider != null)
                {
                    // Only a cached fix is read and no new location request is made, so a device
                    // without a recent fix gives Unknown.
                    global::Android.Locations.Location location = locationManager.GetLastKnownLocation(provider);
                    var providers = locationManager.AllProviders;

                    if (location != null && providers != null && providers.Count > 0)
                    {
                        var latitude = location.Latitude;
                        var longitude = location.Longitude;

                        // Geocoder.GetFromLocation is synchronous and may do network I/O on the
                        // calling thread; an IOException from it ends in the catch below.
                        var geocoder = new global::Android.Locations.Geocoder(_context, Locale.Default);
                        // Asks for up to 10 addresses and returns the first that maps to a known
                        // country.
                        var addresses = geocoder.GetFromLocation(latitude, longitude, 10);

                        if (addresses != null && addresses.Count > 0)
                        {
                            foreach (var address in addresses)
                            {
                                var country = CountryConvert.FromISOCode(address.CountryCode);

                                if (country != Country.Unknown)
                                {
                                    return country;
                                }
                            }
                        }
                    }
                }

                return Country.Unknown;
            }
            catch (Exception)
            {
                // Security, geocoder and service errors all end here as Unknown.
                return Country.Unknown;
            }
        }

        private Country DetectCountryFromLocale()
        {
            // Needs no permission or service, which is why it is the last fallback.
            return CountryConvert.FromISOCode(Locale.Default.Country);
        }

        /// <summary>
        /// Tries network country, then last known location, then device locale. The locale result
        /// is returned even if Unknown.
        /// </summary>
        public override Country DetectDeviceCountry()
        {
            var country = DetectCountryFromMCC();

            if (country != Country.Unknown)
            {
                return country;
            }

            // Reached when, for example, phone state permission is denied or the network gives no
            // mappable code.
            country = DetectCountryFromLocation();

            if (country != Country.Unknown)
            {
                return country;
            }

            country = DetectCountryFromLocale();

            return country;
        }
    }
}
