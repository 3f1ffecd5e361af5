/*
 * Opens Android screens for a publication: the player, the reader, the audio table of contents and
 * the audio settings. Each navigation starts an activity from the current activity's context and
 * returns without doing anything when no activity is current. Player and reader intents come from
 * AndroidContentOpenWF with an encoded last position, or -1 when none is given, and carry extras
 * marking that sync should be skipped on open for the next 30 seconds. A public variant builds a
 * PendingIntent from a version id without those extras.
 */
using System;
using Android.App;
using Android.Content;
using Java.Util;
using Ralmetra.Activities.Audio;
using Ralmetra.Model;
using Ralmetra.Reader.Sync.Content;
using Ralmetra.Core.Epub;
using Ralmetra.Mobile.Common.Publication;
using Ralmetra.Mobile.Common;
using Ralmetra.Activities;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Dialogs;
using Ralmetra.Mobile.Common.Dialogs;
using Ralmetra.Mobile.Localization;
using Ralmetra.Android.Eink;
using Ralmetra.Reader.Db.Documents;

namespace Ralmetra.AudioServices
{
    public class AndroidPublicationNavigationService : CommonNavigationService, IAndroidNavigationService
    {
        private readonly IViewerTypeProvider _viewTypeProvider;
        /// <summary>
        /// Intent extra keys set by BuildAudioNavigationIntent: a flag, and the time until which it
        /// stays valid, as local DateTime ticks.
        /// </summary>
        public const string DontSyncOnOpen = "DontSyncOnOpen";
        public const string DontSyncValidUntil = "DontSyncValidUntil";

        /// <summary>
        /// The span added to the current time to compute the DontSyncValidUntil value.
        /// </summary>
        private TimeSpan DontSyncTimeSpan { get; } = TimeSpan.FromSeconds(30);

        public AndroidPublicationNavigationService(IViewerTypeProvider viewTypeProvider)
        {
            _viewTypeProvider = viewTypeProvider;
        }

        public override void NavigateToPlayerView(IVersionInfo version)
        {
            // A value of -1 for both the spine index and the offset means no position. The intent
            // builder then passes -1 instead of an encoded position.
            short spineIndex = -1;
            int posInChapter = -1;
            
            if (version.LastAccessPosition != null)
            {
                // The stored last access position is decoded into a spine index and an offset
                // within that chapter.
                var epubPos = EpubPosition.decodePosition((long)version.LastAccessPosition);
                spineIndex = epubPos.chapterIndex;
                posInChapter = epubPos.position;
            }

            NavigateToPlayerView(version, spineIndex, posInChapter);            
        }

        public override void NavigateToPlayerView(IVersionInfo version, short spineIndex, int currPositionInChapter)
        {
            Context context = BaseActivity.CurrentActivity?.Context;
            if (context == null) return;

            // The provider's viewer type decides which activity opens. The version is passed on as
            // the reader database VersionInfo.
            Intent intent = BuildAudioNavigationIntent(_viewTypeProvider.GetAudioViewerType(), context, version.VersionInfo as Ralmetra.Reader.Db.Documents.VersionInfo, spineIndex, currPositionInChapter);
            context.StartActivity(intent);
        }

        public override void NavigateToReaderView(IVersionInfo version, short spineIndex, int currPositionInChapter)
        {
            Context context = BaseActivity.CurrentActivity?.Context;
            if (context == null) return;

            Intent intent = BuildAudioNavigationIntent(_viewTypeProvider.GetEpubViewerType(), context, version.VersionInfo as Ralmetra.Reader.Db.Documents.VersionInfo, spineIndex, currPositionInChapter);
            context.StartActivity(intent);
        }

        public override void NavigateToAudioTocView(IVersionInfo doc, IVersionInfo audio, bool isUpdateAvailable)
        {
            var context = BaseActivity.CurrentActivity?.Context;
            if (context == null) return;

            // The TOC screen receives both version ids and the update flag as extras. SingleTop
            // reuses the activity if it is already at the top of the stack.
            var intent = new Intent(context, typeof(AudioTableOfContentActivity));
            intent.SetFlags(ActivityFlags.SingleTop); 
            intent.PutExtra("DocumentVersionId", doc.Id);
            intent.PutExtra("AudioVersionId", audio.Id);
            intent.PutExtra("IsUpadteAvailable", isUpdateAvailable);
            context.StartActivity(intent);
        }

        private Intent BuildAudioNavigationIntent(Type target, Context context, Reader.Db.Documents.VersionInfo version, short spineIndex, int currPositionInChapter)
        {
            // A position is encoded whenever either value is not -1. For example, spine -1 with
            // offset 100 is still encoded, since both must be -1 to mean no position.
            var lastPosition = spineIndex == -1 && currPositionInChapter == -1 ? -1 : EpubPosition.encodeLastPos(spineIndex, currPositionInChapter);
            var intent = AndroidContentOpenWF.GetOpenIntent(context,version , lastPosition, target);
            intent.PutExtra(DontSyncOnOpen, true);
            // The valid-until value is the local time now plus 30 seconds, stored as ticks.
            intent.PutExtra(DontSyncValidUntil, DateTime.Now.Add(DontSyncTimeSpan).Ticks);
            intent.SetFlags(ActivityFlags.SingleTop);

            return intent;
        }

        public PendingIntent BuildAudioNavigationIntent(Type target, Context context, long id, short spineIndex, int currPositionInChapter, int requestCode)
        {
            var lastPosition = spineIndex == -1 && currPositionInChapter == -1 ? -1 : EpubPosition.encodeLastPos(spineIndex, currPositionInChapter);
            var intent = AndroidContentOpenWF.GetOpenIntent(context, id, lastPosition, target);
            intent.SetFlags(ActivityFlags.SingleTop);

            // UpdateCurrent keeps an existing pending intent with the same request code but
            // replaces its extras with this intent's extras.
            var result = PendingIntent.GetActivity(context, requestCode, intent, PendingIntentFlags.UpdateCurrent);

            return result;
        }

        public override void NavigateToAudioSettings()
        {
            // CurrentActivity is null-checked here, like the navigation
            // methods above.
            var context = BaseActivity.CurrentActivity?.Context;
            if (context == null) return;

            var intent = new Intent(context, typeof(SettingsActivity));
            intent.SetAction("settingsType");
            intent.PutExtra("settingsValue", 1);
            intent.PutExtra("hide_login", true);
            context.StartActivity(intent);
        }
        
        protected override bool NavigateToView(IVersionInfo version)
        {
            var context = BaseActivity.CurrentActivity?.Context;
            if (context == null) return false;

            // Opens at the default position with a message box that can only show messages. A
            // prompt for a download or a content type would throw NotSupportedException.
            return new AndroidContentOpenWF(context as Activity, new ViewerTypeProvider(), new CommonUIMessageBox()).Open(version.Id, AndroidContentOpenWF.DEFAULT_POSITION);
        }

        private class CommonUIMessageBox : IUIMessageBox
        {
            public bool AskDownloadCancel(Reader.Db.Documents.VersionInfo ver)
            {
                throw new NotSupportedException();
            }

            public bool AskDownloadStart(Reader.Db.Documents.VersionInfo ver)
            {
                throw new NotSupportedException();
            }

            public bool SelectContentType(Reader.Db.Documents.VersionInfo ver, out ContentType type)
            {
                throw new NotSupportedException();
            }

            public void ShowMessage(string m)
            {
                // The message is shown through the dialog service resolved from the IoC container,
                // with an OK button.
                IoCContainer.Instance.Resolve<IRalmetraDialogService>().ShowMessageDialog(m, StringResources.Ok);
            }
        }
    }
}
