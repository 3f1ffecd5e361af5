/*
 * Applies requested status bar styles to the current activity's window, and applies the last
 * request again whenever an OSAppTheme event arrives, so the style follows light and dark
 * switches. The constructor sets up two event-stream subscriptions, and both feed one Handle
 * method on the UI thread. The last request is the state they share. Only MainActivity,
 * SplashActivity and PlayerActivity are styled. Dispose clears the subscriptions.
 */
namespace Ralmetra.Droid.Handlers
{
    #region Usings

    using System;
    using System.Reactive.Disposables;
    using System.Reactive.Linq;
    using Optional;
    using Optional.Linq;
    using Xamarin.Forms;
    using Xamarin.Forms.Internals;
    using Ralmetra.Core.Utils.Client.Extensions;
    using Ralmetra.Droid.Extensions;
    using static Ralmetra.Events.UiEvents;
    using Ralmetra.Mobile.Common.Data;
    using Ralmetra.Mobile.UI;
    using Ralmetra.Theme;

    #endregion

    public class DroidStatusBarStyleHandler : Ralmetra.Handlers.IHandleEvent<StatusBarStyleRequested>
    {
        #region Fields

        private readonly CompositeDisposable _subscriptions = new CompositeDisposable();
        
        /// <summary>
        /// None until the first request arrives, so theme events before then do nothing.
        /// </summary>
        private Option<StatusBarStyleRequested> _lastRequest = Option.None<StatusBarStyleRequested>();

        #endregion

        public DroidStatusBarStyleHandler()
        {
            Ralmetra.Core.Utils.Client.EventsHub
                .EventsStream<StatusBarStyleRequested>()
                .RunInUIObserveOnUI()
                .Subscribe(Handle)
                .DisposeWith(_subscriptions);

            // The theme value itself is ignored. The stored request is handled again so the style
            // is chosen for the new theme.
            Ralmetra.Core.Utils.Client.EventsHub
                .EventsStream<OSAppTheme>()
                .RunInUIObserveOnUI()
                .Subscribe(_ => _lastRequest.MatchSome(Handle))
                .DisposeWith(_subscriptions);
        }

        #region Methods

        private void Handle(StatusBarStyleRequested request)
        {
            // The request is stored before the activity check. A request that arrives while
            // another activity is in front is still applied again on a later theme change.
            _lastRequest = Optional.Option.Some(request);

            Xamarin.Essentials.Platform.CurrentActivity
                .SomeWhen(act => act is MainActivity || act is SplashActivity || act is Player.PlayerActivity)
                .MatchSome(activity =>
                {
                    // Each request carries one style per theme, and the choice uses
                    // AppTheme.Current.IsLight at handling time. An unknown style value throws
                    // inside the subscription callback.
                    switch (AppTheme.Current.IsLight ? request.StyleForLightTheme : request.StyleForDarkTheme)
                    {
                        case StatusBarStyle.Dark:
                            activity.Window.SetDarkStyle();
                            return;
                        case StatusBarStyle.Light:
                            activity.Window.SetLightStyle();
                            return;
                        default:
                            throw new ArgumentOutOfRangeException("style");
                    }
                });
        }

        #endregion

        public void Dispose()
        {
            // Clear disposes and removes both subscriptions, so the handler no longer reacts to
            // requests or theme events.
            _subscriptions.Clear();
        }
    }
}
