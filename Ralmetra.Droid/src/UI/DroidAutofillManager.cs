/*
 * Wraps Android's autofill system service behind the app's autofill interface. The constructor
 * looks up the service only on Android O or newer and only when a current activity exists;
 * otherwise the stored option stays empty, so every call does nothing or returns false. Support is
 * read once at construction, while the enabled state is read again on each call. The block flag
 * set by BlockAutofill gates only TryRequestAutofill, and setting it also cancels any running
 * session. Cancel and Commit need both support and the enabled state.
 */
using Android.Runtime;
using Android.Views;
using Android.Views.Autofill;
using Ralmetra.Mobile.UI;
using Optional;
using Xamarin.Essentials;

namespace Ralmetra.Droid.UI
{
    public class DroidAutofillManager : IAutofillManager
    {
        /// <summary>
        /// Fixed in the constructor; it stays false when the service could not be obtained.
        /// </summary>
        private readonly bool _isAutofillSupported = false;
        private bool _isAutofillBlocked = false;

        /// <summary>
        /// None when the lookup failed; Map and MatchSome on it turn every use into a no-op.
        /// </summary>
        private Option<AutofillManager> _autofillManager = Option.None<AutofillManager>();

        public DroidAutofillManager()
        {
            var activity = Platform.CurrentActivity;

            // AutofillManager exists only from API 26 (O), and the service lookup needs an
            // activity as its context.
            if (global::Android.OS.Build.VERSION.SdkInt < global::Android.OS.BuildVersionCodes.O ||
                activity == null)
            {
                return;
            }

            // GetSystemService returns a plain Java object; JavaCast gives the managed wrapper,
            // and SomeNotNull turns a null result into None.
            this._autofillManager = activity
                .GetSystemService(Java.Lang.Class.FromType(typeof(AutofillManager)))
                .JavaCast<AutofillManager>()
                .SomeNotNull<AutofillManager>();

            this._isAutofillSupported = this._autofillManager
                .Map(autofillManager => autofillManager.IsAutofillSupported)
                .ValueOr(false);
        }

        /// <summary>
        /// If Autofill is blocked it means that it will be cancelled in case of Request and will never be called.
        /// In other case could be called on Focus or click on Button etc. 
        /// </summary>
        /// <param name="isBlocked">Whether Autofill should be blocked</param>
        public void BlockAutofill(bool isBlocked)
        {
            // Unblocking only clears the flag; it does not start a new request.
            this._isAutofillBlocked = isBlocked;

            if (isBlocked == true)
            {
                this.Cancel();
            }
        }

        public void Cancel()
        {
            if (this.IsAutofillSupported() && this.IsAutofillEnabled())
            {
                this._autofillManager
                    .MatchSome(autofillManager => autofillManager.Cancel());
            }
        }

        public void Commit()
        {
            if (this.IsAutofillSupported() && this.IsAutofillEnabled())
            {
                this._autofillManager
                    .MatchSome(autofillManager => autofillManager.Commit());
            }
        }

        public bool IsAutofillEnabled()
        {
            // Unlike support, which is cached, this queries the service on every call.
            return this._autofillManager
                .Map(autofillManager => autofillManager.IsEnabled)
                .ValueOr(false);
        }

        public bool IsAutofillSupported()
        {
            return this._isAutofillSupported;
        }

        public void TryRequestAutofill<T>(T view)
        {
            // The null check runs even when autofill is unavailable, while a non-View argument is
            // ignored further down.
            if (view == null)
            {
                throw new System.ArgumentNullException(nameof(view));
            }

            if (this.CanRequestAutofill())
            {
                // The 'as' cast gives null for any T that is not an Android View, and the request
                // is then skipped.
                View requestedView = view as View;

                if (requestedView != null)
                {
                    this._autofillManager
                        .MatchSome(autofillManager => autofillManager.RequestAutofill(requestedView));
                }
            }
        }

        private bool CanRequestAutofill()
        {
            // The blocked flag is checked only here, so Cancel and Commit still run while autofill
            // is blocked.
            return this.IsAutofillSupported() &&
                   this.IsAutofillEnabled() &&
                   !this._isAutofillBlocked;
        }
    }
}
