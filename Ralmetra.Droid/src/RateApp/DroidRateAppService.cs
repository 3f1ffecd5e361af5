/*
 * Opens this app's store listing from the current activity, trying each installed store app in
 * turn and then falling back to the web listing. Each store attempt builds a details URI for this
 * package under that store's scheme and launches it only in the store app whose package matches.
 * An attempt returns false when that app does not handle the URI or cannot be started, and then
 * the next option is tried.
 */
using Android.App;
using Android.Content;
using Android.Net;
using Optional;
using Optional.Unsafe;
using Xamarin.Essentials;
using Ralmetra.Core.Utils.Client.Extensions;
using Optional.Collections;

namespace Ralmetra.Droid.RateApp
{
    /// <summary>
    /// Opens the store page for this app, trying Google Play, then Galvorio AppGallery, then the Play
    /// website in a browser.
    /// </summary>
    public class DroidRateAppService : Ralmetra.RateApp.IRateAppService
    {
        private const string GooglePlayStorePackageName = "com.android.vending";
        private const string GalvorioAppGalleryPackageName = "com.galvorio.appmarket";
        private const string GooglePlayProtocolPrefix = "market";
        private const string GalvorioAppGalleryProtocolPrefix = "appmarket";

        private static void RateAppOnGooglePlayWebsite(Context context)
        {
            var intent = new Intent(Intent.ActionView,
                Uri.Parse("https://play.google.com/store/apps/details?id=" + context.PackageName));
            context.StartActivity(intent);
        }

        private bool RateAppInGooglePlay(Context context)
        {
            return TryRateApp(context, GooglePlayStorePackageName, GooglePlayProtocolPrefix);
        }
        
        private bool RateAppInAppGallery(Context context)
        {
            return TryRateApp(context, GalvorioAppGalleryPackageName, GalvorioAppGalleryProtocolPrefix);
        }
        
        private bool TryRateApp(Context context, string marketAppPackageName, string protocolPrefix)
        {
            var marketIntent = new Intent(Intent.ActionView,
                Uri.Parse(protocolPrefix + "://details?id=" + context.PackageName));
            
            
            // Only a resolving activity from the expected store package is used; if that store is
            // missing the result is None, which ValueOrDefault turns into false.
            return context.PackageManager.QueryIntentActivities(marketIntent, 0)
                .FirstOrNone(x => x.ActivityInfo.ApplicationInfo.PackageName == marketAppPackageName)
                .Map(ri =>
                {
                    try
                    {
                        var comp = new ComponentName(ri.ActivityInfo.ApplicationInfo.PackageName, ri.ActivityInfo.Name);
                        // Setting the component sends the intent straight to that store's activity
                        // instead of offering a chooser.
                        marketIntent.SetComponent(comp);
                        context.StartActivity(marketIntent);
                        return true;
                    }
                    catch (ActivityNotFoundException)
                    {
                        return false;
                    }
                    catch (System.Exception ex)
                    {
                        this.LogReport(ex, "DroidRateAppService.TryRateApp exception");
                        return false;
                    }
                })
                .ValueOrDefault();
        }

        public void RateApp()
        {
            // Nothing happens when there is no current activity.
            Xamarin.Essentials.Platform.CurrentActivity.SomeNotNull().MatchSome(activity =>
            {
                if (RateAppInGooglePlay(activity))
                {
                    return;
                }
                if (RateAppInAppGallery(activity))
                {
                    return;
                }

                RateAppOnGooglePlayWebsite(activity);
            });
        }
    }
}
