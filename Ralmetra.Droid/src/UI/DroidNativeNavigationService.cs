/*
 * Starts the app's player and viewer activities and handles back navigation on Android. Navigation
 * data goes into a Prism NavigationParameters collection, which is turned into text with ToString
 * and stored in the "navigation_parameters" intent extra; a separate extra carries the
 * enter-animation flag. Instance creates one shared object lazily. The player intents are built by
 * static methods so that callers holding their own Context can use them, while the instance
 * methods start activities from Xamarin.Essentials' current activity. SwitchToPlayer and
 * SwitchToViewer close one screen and open the other, choosing the order of those two steps by
 * Android version.
 */
using System;
using Android.App;
using Android.Content;
using Ralmetra.Core.AudioPlayer.Model;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Droid.Player;
using Ralmetra.Mobile.Platform;
using Ralmetra.Mobile.UI;
using Optional;
using Prism.Navigation;
using Xamarin.Essentials;

namespace Ralmetra.Droid.UI
{
    public class DroidNativeNavigationService : IDroidNativeNavigationService
    {
        /// <summary>
        /// Sets how long a "don't sync" request stays valid: its deadline is the local time when
        /// the parameters are built plus 30 seconds, stored as ticks.
        /// </summary>
        private static readonly TimeSpan DoNotSyncTimeSpan = TimeSpan.FromSeconds(30);
        /// <summary>
        /// Lazy's default mode creates the instance only once, even under concurrent first access;
        /// the private constructor leaves Instance as the only way to get it.
        /// </summary>
        private static readonly Lazy<IDroidNativeNavigationService> LazyInstance = new Lazy<IDroidNativeNavigationService>(() => new DroidNativeNavigationService());

        public static IDroidNativeNavigationService Instance => LazyInstance.Value;
        private DroidNativeNavigationService()
        {
        }

        public static Intent BuildAudioNavigationIntent(Context context, Guid localId, bool doNotSyncOnOpen = false, bool askForGsmDownload = false, bool withEnterFromBottomAnimation = true, bool openEbookFailed = false, bool openReaderOnFailure = true)
        {
            NavigationParameters parameters = new NavigationParameters
            {
                { "AudiobookId", localId.ToString() },
                { "DontSyncOnOpen", doNotSyncOnOpen },
                { "AskForDownloadOnGsm", askForGsmDownload },
                { "OpenReaderOnFailure", openReaderOnFailure }
            };

            // The expiry key is added only when sync is suppressed, and it uses local
            // DateTime.Now.
            if (doNotSyncOnOpen)
            {
                parameters.Add("DontSyncValidUntil", (DateTime.Now + DoNotSyncTimeSpan).Ticks);
            }

            // This key is present only when the flag is true.
            if (openEbookFailed)
            {
                parameters.Add("OpenEbookFromAudioFailed", true);
            }

            Intent intent = new Intent(context, typeof(PlayerActivity));
            intent.PutExtra("navigation_parameters", parameters.ToString());
            intent.PutExtra("WithEnterFromBottomAnimation", withEnterFromBottomAnimation);
            // With SingleTop, an existing PlayerActivity at the top of the stack receives the
            // intent instead of a second copy being started.
            intent.SetFlags(ActivityFlags.SingleTop);
            return intent;
        }

        public static Intent BuildAudioSampleNavigationIntent(Context context, IAudioSampleModel sample)
        {
            if (context == null) throw new ArgumentNullException(nameof(context));
            if (sample == null) throw new ArgumentNullException(nameof(sample));

            // AbsoluteUri turns the cover Uri into the string form that the private overload
            // requires.
            return BuildAudioSampleNavigationIntent(context, sample.File.LocalFilePath,
                sample.CoverUri.AbsoluteUri, sample.File.Title);
        }

        private static Intent BuildAudioSampleNavigationIntent(Context context, string sampleUrl, string coverUrl, string title)
        {
            if (context == null) throw new ArgumentNullException(nameof(context));
            if (sampleUrl == null) throw new ArgumentNullException(nameof(sampleUrl));
            if (coverUrl == null) throw new ArgumentNullException(nameof(coverUrl));
            if (title == null) throw new ArgumentNullException(nameof(title));

            NavigationParameters parameters = new NavigationParameters
            {
                { "AudioSampleUrl", sampleUrl },
                { "AudioCoverUrl", coverUrl },
                { "AudioSampleTitle", title }
            };
            Intent intent = new Intent(context, typeof(PlayerActivity));
            intent.PutExtra("navigation_parameters", parameters.ToString());
            intent.SetFlags(ActivityFlags.SingleTop);
            return intent;
        }

        private static void NavigateToViewer(NavigationParameters navParams, bool withEnterFromBottomAnimation = true)
        {
            // Unlike the player intents, this one sets no SingleTop flag.
            Activity currentActivity = Platform.CurrentActivity;
            Intent intent = new Intent(currentActivity, typeof(ViewerActivity));
            intent.PutExtra("navigation_parameters", navParams.ToString());
            intent.PutExtra("WithEnterFromBottomAnimation", withEnterFromBottomAnimation);
            currentActivity.StartActivity(intent);
        }

        public void GoBack(bool withExitToBottomAnimation = true)
        {
            // When there is no current activity, nothing happens.
            Platform.CurrentActivity
                .SomeNotNull()
                .MatchSome(activity => GoBack(activity, withExitToBottomAnimation));
        }

        private static void GoBack(Activity activity, bool withExitToBottomAnimation = true)
        {
            // If the activity declares a parent, it navigates up to that parent. ClearTop together
            // with SingleTop brings an existing parent forward and closes the activities above it.
            // Otherwise the activity just finishes, and then no exit animation is applied.
            AndroidX.Core.App.NavUtils.GetParentActivityName(activity)
                .SomeNotNull()
                .Match(_ =>
                    {
                        Intent upIntent = AndroidX.Core.App.NavUtils.GetParentActivityIntent(activity);
                        upIntent.AddFlags(ActivityFlags.SingleTop | ActivityFlags.ClearTop);
                        AndroidX.Core.App.NavUtils.NavigateUpTo(activity, upIntent);
                        if(withExitToBottomAnimation)
                            activity.OverridePendingTransition(Resource.Animation.activity_exit_from_bottom, Resource.Animation.activity_close_scale_fade);
                    }
                    , activity.Finish);
        }

        public bool IsPlayerVisible()
        {
            // True only while the activity that Xamarin.Essentials tracks as current is the
            // player.
            return Platform.CurrentActivity is PlayerActivity;
        }

        public void NavigateToViewer(string pathToEpub)
        {
            var parameters = new NavigationParameters
            {
                { "EpubPath", pathToEpub }
            };

            NavigateToViewer(parameters);
        }

        public void NavigateToViewer(Guid localId, bool isSample = false, bool doNotSyncOnOpen = false, bool withEnterFromBottomAnimation = true, bool openEbookFromAudio = false, bool openPlayerOnFailure = false)
        {
            // isSample decides whether the id is sent as a sample id or an ebook id.
            NavigationParameters parameters = new NavigationParameters
            {
                { isSample ? "LocalSampleId" : "LocalEbookId", localId.ToString() },
                { "DontSyncOnOpen", doNotSyncOnOpen },
                { "OpenEbookFromAudio", openEbookFromAudio },
                { "OpenPlayerOnFailure", openPlayerOnFailure }
            };

            if (doNotSyncOnOpen)
            {
                parameters.Add("DontSyncValidUntil", (DateTime.Now + DoNotSyncTimeSpan).Ticks);
            }

            NavigateToViewer(parameters, withEnterFromBottomAnimation);
        }

        public void NavigateToPlayer(Guid localId, bool doNotSyncOnOpen = false, bool withEnterFromBottomAnimation = true, bool openEbookFailed = false, bool openReaderOnFailure = true)
        {
            Activity currentActivity = Platform.CurrentActivity;
            Context context = currentActivity;

            // askForGsmDownload is always false from this path.
            context.StartActivity(BuildAudioNavigationIntent(
                context, localId, doNotSyncOnOpen, askForGsmDownload: false, withEnterFromBottomAnimation, openEbookFailed, openReaderOnFailure));
        }

        public void NavigateToPlayer(string sampleUrl, string coverUrl, string title)
        {
            if (sampleUrl == null) throw new ArgumentNullException(nameof(sampleUrl));
            if (coverUrl == null) throw new ArgumentNullException(nameof(coverUrl));
            if (title == null) throw new ArgumentNullException(nameof(title));

            Activity currentActivity = Platform.CurrentActivity;
            Context context = currentActivity;

            context.StartActivity(BuildAudioSampleNavigationIntent(context, sampleUrl, coverUrl, title));
        }

        public void SwitchToPlayer(
            ViewerActivity activity, Guid ebookId, bool openEbookFailed)
        {
            // On API 33 (Tiramisu) and newer, the given activity is closed first and the player
            // started afterwards. On older versions the player starts first, and GoBack then acts
            // on whatever activity is current. Both paths pass doNotSyncOnOpen true and disable
            // the enter and exit animations.
            if (global::Android.OS.Build.VERSION.SdkInt >= global::Android.OS.BuildVersionCodes.Tiramisu)
            {
                GoBack((Activity)activity, false);
                this.NavigateToPlayer(ebookId, true, false, openEbookFailed);
                return;
            }

            this.NavigateToPlayer(ebookId, true, false, openEbookFailed);
            this.GoBack(false);
        }

        public void SwitchToViewer(PlayerActivity activity, Guid id, bool openEbookFromAudio = false)
        {
            // This follows the same version-dependent ordering as SwitchToPlayer, with syncing
            // suppressed and no animations.
            if (global::Android.OS.Build.VERSION.SdkInt >= global::Android.OS.BuildVersionCodes.Tiramisu)
            {
                GoBack((Activity)activity, false);
                this.NavigateToViewer(id, isSample: false, doNotSyncOnOpen: true, withEnterFromBottomAnimation: false, openEbookFromAudio);
                return;
            }

            this.NavigateToViewer(id, isSample: false, doNotSyncOnOpen: true, withEnterFromBottomAnimation: false, openEbookFromAudio);
            this.GoBack(false);
        }
    }
}
