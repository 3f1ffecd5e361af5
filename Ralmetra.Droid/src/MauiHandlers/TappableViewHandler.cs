/*
 * Makes a content view clickable, gives it a rounded ripple background unless the TappableView
 * disables it, and runs the view's command when it is clicked. The view is kept from creation, so
 * connecting and disconnecting can add and remove the click handler on it.
 */
using System;
using JetBrains.Annotations;
using Ralmetra.Controls;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Droid.Controls;
using Ralmetra.Mobile.Common;
using Microsoft.Maui.Handlers;
using Microsoft.Maui.Platform;
using Optional;
using Optional.Linq;
using Button = Google.Android.Material.Button.MaterialButton;

namespace Ralmetra.Droid.MauiHandlers;

public class TappableViewHandler : ContentViewHandler
{
    /// <summary>
    /// Assigned in CreatePlatformView, which runs before ConnectHandler uses it.
    /// </summary>
    ContentViewGroup _view = null!;

    protected override ContentViewGroup CreatePlatformView()
    {
        _view = base.CreatePlatformView();
        _view.Clickable = true;

        // The pattern matches only a TappableView whose DisableRippleEffect is false; any other
        // view keeps the base background.
        if (VirtualView is TappableView { DisableRippleEffect: false, })
        {
            _view.SetBackgroundResource(Resource.Drawable.background_rounded_ripple);
        }

        return _view;
    }

    /// <summary>
    /// A null command, or one whose CanExecute returns false, is skipped; the same CommandParameter
    /// is used for both the check and the execution.
    /// </summary>
    void ControlOnClick(object sender, EventArgs e)
    {
        var virtualView = (TappableView)VirtualView;

        virtualView.Command.SomeNotNull()
            .Where(cmd => cmd.CanExecute(virtualView.CommandParameter))
            .MatchSome(cmd => cmd.Execute(virtualView.CommandParameter));
    }

    protected override void ConnectHandler(ContentViewGroup platformView)
    {
        _view.Click += ControlOnClick;
        base.ConnectHandler(platformView);
    }

    protected override void DisconnectHandler(ContentViewGroup platformView)
    {
        _view.Click -= ControlOnClick;
        base.DisconnectHandler(platformView);
    }
}
