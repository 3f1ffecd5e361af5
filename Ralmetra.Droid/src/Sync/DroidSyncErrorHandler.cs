/*
 * Adapts the shared sync error handling to whichever Android activity is in front. Unauthorized
 * access is handled only on the main screen. A wrong password first closes an open viewer or
 * player without syncing, then runs the shared handling. A server maintenance message on the
 * viewer or player goes through the native dialog service, and from the player it returns to the
 * viewer before the caller's callback runs; on the main screen the base handling is used instead.
 */
using System;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Android.Content;
using Ralmetra.Dialogs;
using Ralmetra.Dialogs.Results;
using Ralmetra.Droid.Player;
using Ralmetra.Mobile.Common.Extensions;
using Ralmetra.Mobile.Db;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Localization;
using Ralmetra.Mobile.UI;
using Ralmetra.Sync;
using Newtonsoft.Json;
using Xamarin.Essentials;

namespace Ralmetra.Droid.Sync
{
    public class DroidSyncErrorHandler : SyncErrorHandler
    {
        private readonly INativeDialogService _nativeDialogService;

        public DroidSyncErrorHandler(IContainer container) : base(container)
        {
            _nativeDialogService = container.Resolve<INativeDialogService>();
        }

        protected override async Task OnUnauthorizedAccessError()
        {
            if (!CanHandleError())
                return;

            // Unless the main activity is in front, the error is ignored and the base handling
            // does not run.
            var mainActivity = Platform.CurrentActivity as MainActivity;
            if (mainActivity == null)
                return;

            await base.OnUnauthorizedAccessError();
        }

        protected override async Task OnWrongPasswordError()
        {
            if (!CanHandleError())
                return;

            var currentActivity = Platform.CurrentActivity;
            if (currentActivity is ViewerActivity viewerActivity)
            {
                viewerActivity.CloseViewWithoutSync();
                await base.OnWrongPasswordError();
            }
            else if (currentActivity is PlayerActivity playerActivity)
            {
                playerActivity.CloseViewWithoutSync();
                await base.OnWrongPasswordError();
            }
            else if (currentActivity is MainActivity)
            {
                await base.OnWrongPasswordError();
            }
            else if (currentActivity != null)
            {
                // Any other activity throws; without one (a sync of the process started without
                // its UI) nothing is shown.
                throw new ArgumentOutOfRangeException(nameof(Platform.CurrentActivity));
            }
        }

        protected override void HandleMaintenanceOnServerError(
            string message, Action onDialogHasShown)
        {
            var currentActivity = Platform.CurrentActivity;
            // The activity is captured once, so the close callback acts on the activity that was
            // in front when the dialog opened.
            if (currentActivity is ViewerActivity || currentActivity is PlayerActivity)
            {
                _nativeDialogService.ShowMessage(
                    MessageDialogModel.Error(
                        StringResources.GeneralErrorDialogTitle,
                        message,
                        StringResources.Ok))
                    .RunInUIObserveOnUI()
                    .Subscribe(_ =>
                    {
                        if (currentActivity is PlayerActivity playerActivity)
                        {
                            playerActivity.TryNavigateBackToViewer();
                        }

                        // Runs after the dialog closes, and after any return from the player to
                        // the viewer.
                        onDialogHasShown();
                    });
            }
            else if (currentActivity is MainActivity)
            {
                // Only the main activity reaches the base handling; for any other activity, or
                // none, nothing is shown and onDialogHasShown is never called.
                base.HandleMaintenanceOnServerError(message, onDialogHasShown);
            }
        }
    }
}
