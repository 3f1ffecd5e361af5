/*
 * Forwards window inset changes of an activity's content view to the shared screen info, then asks
 * the full-screen service to refresh. Start walks from the window to the decor view to the content
 * view, and registers a listener only if all three exist. Stop removes the listener and forgets
 * the view. Both run under one lock, so a concurrent Start and Stop cannot interleave on the
 * stored view.
 */
using System;
using Android.App;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Java.Lang;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Droid.UI;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.UI;
using Optional;
using Exception = System.Exception;
using Object = Java.Lang.Object;

namespace Ralmetra.Droid
{
    public class DroidActivityInsetWatcher
    {
        private readonly object _sync = new object();
        /// <summary>
        /// Holds the content view that has the listener attached, or None when nothing is
        /// registered.
        /// </summary>
        private Optional.Option<View> _rootView;
        
        public void Start(Activity activity)
        {
            if(activity == null) throw new ArgumentNullException(nameof(activity));

            lock (_sync)
            {
                Optional.Option<Window> vWindow = activity.Window.SomeNotNull();
                Optional.Option<View> vDecorView = vWindow.FlatMap(window => window.DecorView.SomeNotNull());
                Optional.Option<View> vRootView = vDecorView.FlatMap(decorView => decorView.FindViewById(global::Android.Resource.Id.Content).SomeNotNull());
                vRootView.MatchSome(rootView =>
                {
                    rootView.SetOnApplyWindowInsetsListener(new OnApplyWindowInsetsListener());
                    _rootView = rootView.Some();
                });
            }
        }

        public void Stop()
        {
            lock (_sync)
            {
                _rootView.MatchSome(rootView => rootView.SetOnApplyWindowInsetsListener(null));
                _rootView = Optional.Option.None<View>();
            }
        }

        private class OnApplyWindowInsetsListener : Object, View.IOnApplyWindowInsetsListener
        {
            private IDroidScreenInfo DroidScreenInfo => _droidScreenInfoLazy.Value;
            
            /// <summary>
            /// Resolved from the IoC container on the first inset callback, not when the listener
            /// is created.
            /// </summary>
            private readonly Lazy<IDroidScreenInfo> _droidScreenInfoLazy = new Lazy<IDroidScreenInfo>(() => IoCContainer.Instance.Resolve<IDroidScreenInfo>()); 
            
            public WindowInsets OnApplyWindowInsets(View v, WindowInsets insets)
            {
                this.LogDebug($"OnApplyWindowInsets system l={insets.SystemWindowInsetLeft}" +
                              $" t={insets.SystemWindowInsetTop} r={insets.SystemWindowInsetRight}" +
                              $" b={insets.SystemWindowInsetBottom}" +
                              $" stable l={insets.StableInsetLeft} t={insets.StableInsetTop}" +
                              $" r={insets.StableInsetRight} b={insets.StableInsetBottom}");

                // Screen info is updated before the full-screen refresh is requested, and the
                // insets are returned to the view unchanged.
                DroidScreenInfo.OnApplyWindowInsets(insets);
                FullScreenService.RequestRefresh();
                return insets;
            }
        }
    }
}
