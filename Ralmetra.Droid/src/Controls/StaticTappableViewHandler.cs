/*
 * Maps a tappable content view to an Android view group whose click stream runs the view's
 * command. CreatePlatformView stores the view in a field, and ConnectHandler subscribes to that
 * field's clicks, so it relies on CreatePlatformView having run first. DisconnectHandler assigns
 * an empty disposable to the SerialDisposable, which disposes the click subscription and stops
 * handling taps.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Ralmetra.Controls;
using Microsoft.Maui.Handlers;
using Microsoft.Maui.Platform;
using Optional;
using Optional.Linq;

namespace Ralmetra.Droid.Controls
{
    public class StaticTappableViewHandler : ContentViewHandler
    {
        private readonly SerialDisposable _subscription = new SerialDisposable();
        private StaticContentViewGroup _view;

        protected override ContentViewGroup CreatePlatformView()
        {
            _view = new StaticContentViewGroup(Context)
            {
                ClipChildren = false
            };
            
            _view.Init();

            _view.SetBackgroundResource(Resource.Color.transparent);

            return _view;
        }

        private void ControlOnClick()
        {
            StaticTappableView control = (StaticTappableView)VirtualView;
            // Runs the command only when it is non-null and CanExecute accepts the same parameter
            // that Execute then receives.
            control.Command.SomeNotNull()
                .Where(cmd => cmd.CanExecute(control.CommandParameter))
                .MatchSome(cmd => cmd.Execute(control.CommandParameter));
        }

        protected override void ConnectHandler(ContentViewGroup platformView)
        {
            _subscription.Disposable = _view.ClickStream
                .RunInUIObserveOnUI()
                .Subscribe(_ => ControlOnClick());
            base.ConnectHandler(platformView);
        }

        protected override void DisconnectHandler(ContentViewGroup platformView)
        {
            _subscription.Disposable = Disposable.Empty;
            base.DisconnectHandler(platformView);
        }
    }
}
