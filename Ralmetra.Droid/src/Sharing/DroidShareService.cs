/*
 * Shares text and story images through Android intents started from the current activity. Each Can
 * check builds an intent with the same action as its share method and asks the package manager
 * whether any activity resolves it. WhatsApp, SMS and story sharing resolve again before starting
 * the activity, so a missing target is silently ignored. Story sharing takes two steps:
 * PrepareStory asks the story image builder for an image path, and the Instagram or Facebook
 * method then hands that path to ShareStory. ShareStory exposes the file through a FileProvider
 * content URI under an authority fixed at construction.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using Android.Content;
using Android.Text;
using AndroidX.Core.Content;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Mobile.Common.Helpers;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Localization;
using Ralmetra.Sharing;
using Optional;
using Optional.Unsafe;
using Xamarin.Essentials;
using File = Java.IO.File;
using Uri = Android.Net.Uri;

namespace Ralmetra.Droid.Sharing
{
    public class DroidShareService : IShareService
    {
        /// <summary>
        /// Extra keys and actions read by the story targets. The two actions are also what the
        /// story Can checks resolve against.
        /// </summary>
        private const string StoriesContentUrl = "content_url";
        private const string StoriesSourceApplication = "source_application";
        private const string FacebookAppId = "com.facebook.platform.extra.APPLICATION_ID";
        private const string FacebookIntentAction = "com.facebook.stories.ADD_TO_STORY";
        private const string InstagramIntentAction = "com.instagram.share.ADD_TO_STORY";
        /// <summary>
        /// GetUriForFile needs an authority that matches a FileProvider declared by the app,
        /// otherwise it throws inside ShareStory.
        /// </summary>
        private const string RalmetraFileProviderBase = "com.ralmetra.provider";
        
        private const string WhatsAppPackage = "com.whatsapp";
        private const string ImageIntentType = "image/jpeg";
        private const string SmsBody = "sms_body";
        /// <summary>
        /// A URI with no recipient; the text goes in the sms_body extra instead.
        /// </summary>
        private const string SmsData = "sms:";
        private const string TextIntentType = "text/plain";

        private readonly IStoryImageBuilder _storyImageBuilder;
        /// <summary>
        /// Computed once in the constructor from the base authority and the optional postfix.
        /// </summary>
        private readonly string _ralmetraFileProvider;

        public DroidShareService(IContainer container)
        {
            _storyImageBuilder = container.Resolve<IStoryImageBuilder>();
            
            var ralmetraFileProvider = RalmetraFileProviderBase;
            // Builds with a version-name postfix use a separate authority, e.g.
            // "com.ralmetra.provider." plus that postfix.
            AppConstants.VersionNamePostfix.MatchSome(postfix => { ralmetraFileProvider += "." + postfix; });
            _ralmetraFileProvider = ralmetraFileProvider;
        }

        public bool CanShareToWhatsApp()
        {
            // Addresses the WhatsApp package explicitly, so this is false when no component in
            // that package resolves the send intent.
            return CanResolveIntent(Intent.ActionSend, TextIntentType,
                package: WhatsAppPackage.Some(),
                data: Option.None<string>());
        }

        public bool CanShareToInstagramStories()
        {
            // No package is set, so any installed app that handles the story action counts.
            return CanResolveIntent(InstagramIntentAction, ImageIntentType,
                package: Option.None<string>(),
                data: Option.None<string>());
        }

        public bool CanShareToFacebookStories()
        {
            return CanResolveIntent(FacebookIntentAction, ImageIntentType,
                package: Option.None<string>(),
                data: Option.None<string>());
        }

        public bool CanSendMessage()
        {
            // Uses the same action and sms: data URI that SendMessage sends.
            return CanResolveIntent(Intent.ActionSendto, TextIntentType, Option.None<string>(), SmsData.Some());
        }

        public IObservable<Option<string>> PrepareStory(ShareRequest model)
        {
            if (model == null)
            {
                throw new ArgumentNullException(nameof(model));
            }

            // The builder's observable is returned unchanged. The path it emits is a local file
            // path, which is the form ShareStory turns into a content URI.
            return _storyImageBuilder.GetStoryImage(model);
        }

        public void ShareToWhatsApp(string shareText)
        {
            if (shareText == null)
            {
                throw new ArgumentNullException(nameof(shareText));
            }
            var activity = Xamarin.Essentials.Platform.CurrentActivity;
            var whatsAppMessageIntent = new Intent(Intent.ActionSend);
            whatsAppMessageIntent.SetType(TextIntentType);
            whatsAppMessageIntent.PutExtra(Intent.ExtraText, shareText);
            whatsAppMessageIntent.SetPackage(WhatsAppPackage);
            // If nothing resolves, the call returns without starting anything and without
            // signalling the caller.
            whatsAppMessageIntent.ResolveActivity(activity.PackageManager).SomeNotNull().MatchSome(_ =>
            {
                activity.StartActivity(whatsAppMessageIntent);
            });
        }

        public void ShareInstagramStory(string storyImageUri, string shareUrl)
        {
            if (storyImageUri == null)
            {
                throw new ArgumentNullException(nameof(storyImageUri));
            }

            if (shareUrl == null)
            {
                throw new ArgumentNullException(nameof(shareUrl));
            }
            // Instagram gets no extras beyond the ones ShareStory always adds.
            ShareStory(InstagramIntentAction, storyImageUri, shareUrl, Option.None<Dictionary<string, string>>());
        }

        public void ShareFacebookStory(string storyImageUri, string shareUrl)
        {
            if (storyImageUri == null)
            {
                throw new ArgumentNullException(nameof(storyImageUri));
            }

            if (shareUrl == null)
            {
                throw new ArgumentNullException(nameof(shareUrl));
            }
            // Facebook also gets the app id under its platform key, on top of source_application,
            // which ShareStory already fills with the same id.
            ShareStory(FacebookIntentAction, storyImageUri, shareUrl, new Dictionary<string, string>
            {
                {FacebookAppId, AppConstants.FacebookAppId}
            }.Some());
        }

        public void SendMessage(string shareText)
        {
            if (shareText == null)
            {
                throw new ArgumentNullException(nameof(shareText));
            }
            var activity = Xamarin.Essentials.Platform.CurrentActivity;
            var messageIntent = new Intent(Intent.ActionSendto);
            messageIntent.SetType(TextIntentType);
            messageIntent.SetData(global::Android.Net.Uri.Parse(SmsData));
            messageIntent.PutExtra(SmsBody, shareText);
            messageIntent.ResolveActivity(activity.PackageManager).SomeNotNull().MatchSome(_ =>
            {
                activity.StartActivity(messageIntent);
            });
        }

        /// <summary>
        /// Unlike the other share methods, this does not check resolution. It always starts a
        /// system chooser titled with a localized string.
        /// </summary>
        public void ShareMessage(string message)
        {
            if (message == null)
            {
                throw new ArgumentNullException(nameof(message));
            }
            var intent = new Intent(Intent.ActionSend);
            intent.PutExtra(Intent.ExtraText, message);
            intent.SetType(TextIntentType);
            Xamarin.Essentials.Platform.CurrentActivity.StartActivity(Intent.CreateChooser(intent, StringResources.ChooseSharingMethod));
        }

        /// <summary>
        /// Builds an intent from the action and type, plus the data and package when present, and
        /// reports whether any activity resolves it. For example, CanSendMessage passes SENDTO with
        /// data "sms:" and no package.
        /// </summary>
        private static bool CanResolveIntent(string action, string type, Option<string> package, Option<string> data)
        {
            var intent = new Intent(action);
            intent.SetType(type);
            data.MatchSome(dataValue => { intent.SetData(Uri.Parse(dataValue)); });
            package.MatchSome(packageValue => { intent.SetPackage(packageValue); });
            return intent.ResolveActivity(Xamarin.Essentials.Platform.CurrentActivity.PackageManager).SomeNotNull().HasValue;
        }

        /// <summary>
        /// Any exception, such as GetUriForFile rejecting a path outside the provider's configured
        /// roots, is logged as a warning and the share is dropped.
        /// </summary>
        private void ShareStory(string intentAction, string storyImageUri, string shareUrl,
            Option<Dictionary<string, string>> extras)
        {
            try
            {
                var activity = Xamarin.Essentials.Platform.CurrentActivity;
                // Turns the local path into a content URI so the receiving app can read the image
                // without direct file access. The read-permission flag below completes this.
                var uriForFile = FileProvider.GetUriForFile(activity, _ralmetraFileProvider, new File(storyImageUri));
                var instagramIntent = new Intent(intentAction);
                instagramIntent.SetDataAndType(uriForFile, ImageIntentType);
                instagramIntent.PutExtra(StoriesContentUrl, shareUrl);
                instagramIntent.PutExtra(StoriesSourceApplication, AppConstants.FacebookAppId);
                extras.MatchSome(dict =>
                {
                    // Caller extras are added after the fixed ones, so a duplicate key would
                    // overwrite them.
                    foreach (var (key, value) in dict)
                    {
                        instagramIntent.PutExtra(key, value);
                    }
                });
                // SetFlags replaces any earlier flags. The grant gives the target read access to
                // the content URI.
                instagramIntent.SetFlags(ActivityFlags.GrantReadUriPermission);
                instagramIntent.ResolveActivity(activity.PackageManager).SomeNotNull().MatchSome(_ =>
                {
                    activity.StartActivity(instagramIntent);
                });
            }
            catch (Exception e)
            {
                this.LogWarning(nameof(ShareStory), e);
            }
        }
    }
}
