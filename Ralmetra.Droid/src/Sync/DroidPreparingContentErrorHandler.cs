/*
 * Shows the preparing-content error to the user, one dialog at a time, through a single shared
 * handler. While a dialog is open, further errors show nothing and are marked handled at once.
 * Viewer and player screens use the native dialog service, and the main screen uses the general
 * one. Closing either dialog clears the flag and then marks the error handled.
 */
using System;
using System.Reactive.Linq;
using Ralmetra.Dialogs;
using Ralmetra.Dialogs.Results;
using Ralmetra.Droid.Player;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Localization;
using Ralmetra.Sync;
using Xamarin.Essentials;
using static Ralmetra.Mobile.Common.Events.SynchronizeEvents;

namespace Ralmetra.Droid.Sync
{
    public class DroidPreparingContentErrorHandler : PreparingContentErrorHandler
    {
        /// <summary>
        /// The one instance is built from the global container the first time Instance is read.
        /// </summary>
        private static readonly Lazy<IPreparingContentErrorHandler> Lazy =
            new Lazy<IPreparingContentErrorHandler>(
                () => new DroidPreparingContentErrorHandler(IoCContainer.Instance));

        private readonly IDialogService _dialogService;
        private readonly INativeDialogService _nativeDialogService;
        /// <summary>
        /// ShowMessage callers and the dialog close callback both read and write this flag, and
        /// volatile keeps each read current.
        /// </summary>
        private volatile bool _isDialogShown;

        private DroidPreparingContentErrorHandler(IContainer container) : base(container)
        {
            _dialogService = container.Resolve<IDialogService>();
            _nativeDialogService = container.Resolve<INativeDialogService>();
            _isDialogShown = false;
        }

        public static IPreparingContentErrorHandler Instance => Lazy.Value;

        public override void ShowMessage(PreparingContentError error)
        {
            // An error that arrives while a dialog is open is not shown, but it still goes to
            // ErrorHandled, just as it would after a closed dialog.
            if (_isDialogShown)
            {
                PreparingContentErrorService.ErrorHandled(error);
                return;
            }

            var dialog = MessageDialogModel.Information(StringResources.PreparingContentErrorMessage, StringResources.Ok);

            var currentActivity = Platform.CurrentActivity;
            if (currentActivity is ViewerActivity || currentActivity is PlayerActivity)
            {
                _isDialogShown = true;
                _nativeDialogService.ShowMessage(dialog)
                    .RunInUIObserveOnUI()
                    .Subscribe(_ =>
                    {
                        OnErrorDialogClosed(error);
                    });
            }
            else if (currentActivity is MainActivity)
            {
                _isDialogShown = true;
                _dialogService.ShowMessage(dialog)
                    .RunInUIObserveOnUI()
                    .Subscribe(_ =>
                    {
                        OnErrorDialogClosed(error);
                    });
            }
            else
            {
                // Any other activity, or none, throws before the flag is set, so the flag stays
                // false for later errors.
                throw new ArgumentOutOfRangeException(nameof(Platform.CurrentActivity));
            }
        }

        private void OnErrorDialogClosed(PreparingContentError error)
        {
            _isDialogShown = false;
            PreparingContentErrorService.ErrorHandled(error);
        }
    }
}
