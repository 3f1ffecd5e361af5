/*
 * Bridges a RoundedButton to an Android DroidRoundedButton. A static property mapper pushes text,
 * icon, colours, border width and height onto the native view whenever the matching property is
 * mapped. Connecting the handler stores the native view and attaches one click listener and one
 * touch listener. These listeners turn native taps back into Clicked, Pressed and Released on the
 * cross-platform button. Disconnecting detaches both listeners so the native view stops calling
 * into the handler.
 */
using System;
using Android.Content;
using Android.Views;
using Ralmetra.Controls;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Droid.Extensions;
using Ralmetra.Droid.Renderers;
using Ralmetra.Events;
using Microsoft.Maui;
using IView = Microsoft.Maui.IView;
using Microsoft.Maui.Handlers;
using Optional;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using ResourceManager = Microsoft.Maui.Controls.Compatibility.Platform.Android.ResourceManager;

namespace Ralmetra.Droid.MauiHandlers;

/// <summary>
/// Maps a RoundedButton to a DroidRoundedButton, forwarding its text, icon, colours, border, shadow and
/// height, and raising Clicked, Pressed and Released from native taps.
/// </summary>
public sealed class RoundedButtonHandler : ViewHandler<RoundedButton, DroidRoundedButton>
{
	/// <summary>
	/// Builds on the standard view mapper, so base view properties still map. Each entry adds or
	/// replaces the handling for one RoundedButton property.
	/// </summary>
	private static readonly IPropertyMapper<RoundedButton, RoundedButtonHandler> PropertyMapper = new PropertyMapper<RoundedButton, RoundedButtonHandler>(ViewHandler.ViewMapper)
	{
		[nameof(RoundedButton.Height)] = MappingHeight,
		[nameof(RoundedButton.ShadowColor)] = MapShadowColor,
		[nameof(RoundedButton.BorderColor)] = MapBorderColor,
		[nameof(RoundedButton.BorderWidth)] = MapBorderWidth,
		[nameof(RoundedButton.BackgroundColor)] = MapBackgroundColor,
		[nameof(RoundedButton.ImageSource)] = UpdateImageButton,
		[nameof(RoundedButton.Text)] = MapText
	};

	/// <summary>
	/// Created once per handler and reused on every connect. Each listener reads VirtualView only
	/// when an event fires.
	/// </summary>
	private readonly ButtonClickListener _clickListener;
	private readonly ButtonTouchListener _touchListener;

	/// <summary>
	/// Holds the native view captured in ConnectHandler, wrapped as an Option; UpdateImageButton
	/// reads it from here.
	/// </summary>
	private Option<DroidRoundedButton> _droidRoundedButton;

	public RoundedButtonHandler() : base(PropertyMapper, ViewCommandMapper)
	{
		_clickListener = new ButtonClickListener(this);
		_touchListener = new ButtonTouchListener(this);
	}

	protected override DroidRoundedButton CreatePlatformView()
	{
		// Wrapping the context with the Button_Flat style makes the native button inflate with
		// that theme's attributes.
		return new DroidRoundedButton(new ContextThemeWrapper(base.Context, Resource.Style.Button_Flat));
	}

	protected override void ConnectHandler(DroidRoundedButton platformView)
	{
		_droidRoundedButton = platformView.SomeNotNull();
		platformView.SetOnClickListener(_clickListener);
		platformView.SetOnTouchListener(_touchListener);
		// The listeners are attached before base.ConnectHandler runs the mappers, so taps are
		// wired before the first property updates reach the view.
		base.ConnectHandler(platformView);
	}

	protected override void DisconnectHandler(DroidRoundedButton platformView)
	{
		// Detaching the listeners drops the native view's references to them, so later taps no
		// longer reach the handler.
		platformView.SetOnClickListener(null!);
		platformView.SetOnTouchListener(null!);
		base.DisconnectHandler(platformView);
	}

	private static void UpdateImageButton(RoundedButtonHandler handler, RoundedButton roundedButton)
	{
		handler.UpdateImageButton();
	}

	private void UpdateImageButton()
	{
		// The drawable is resolved by name from IconSource, which is cast to string. The action is
		// lifted to a function and applied first to the virtual control and then to the stored
		// native view. The result is discarded.
		_ = ((Action<RoundedButton, DroidRoundedButton>)((mauiControl, nativeControl) => nativeControl
				.SetImageDrawable(ResourceManager.GetDrawable(nativeControl.Context, (string)mauiControl.IconSource))))
			.ToFunc()
			.Some()
			.Apply(this.VirtualControl())
			.Apply(_droidRoundedButton);
	}

	private void SetBackground()
	{
		// Lets the native button rebuild its background from its current state.
		PlatformView.UpdateBackground();
	}

	private static void OnClick(IButton button)
	{
		button.Clicked();
	}

	private static bool OnTouch(IButton button, MotionEvent e)
	{
		switch (e.ActionMasked)
		{
			case MotionEventActions.Down:
				button.Pressed();
				break;

			case MotionEventActions.Up or MotionEventActions.Cancel:
				button.Released();
				break;
		}

		// Returning false leaves the event unconsumed, so Android's own click detection still runs
		// and the click listener fires after Up.
		return false;
	}

	private static void MapBackgroundColor(RoundedButtonHandler handler, RoundedButton view)
	{
		// A null colour leaves the native background colour unchanged.
		view.BackgroundColor.SomeNotNull().MatchSome(color => handler.PlatformView.BackgroundColor = color.ToFormsColor());
	}

	private static void MappingHeight(RoundedButtonHandler handler, IView view)
	{
		MapHeight(handler, view);
		// Runs the standard height mapping first, then refreshes the background so it reflects the
		// new height.
		handler.SetBackground();
	}

	private static void MapText(RoundedButtonHandler handler, RoundedButton view)
	{
		handler.PlatformView.Text = view.Text;
	}

	private static void MapShadowColor(RoundedButtonHandler handler, RoundedButton view)
	{
		// Unlike the background and border colours, a null shadow colour is passed through as
		// None.
		handler.PlatformView.ShadowMauiColor = view.ShadowColor.SomeNotNull();
	}

	private static void MapBorderColor(RoundedButtonHandler handler, RoundedButton view)
	{
		view.BorderColor.SomeNotNull().MatchSome(color => handler.PlatformView.BorderColor = color.ToFormsColor());
	}

	private static void MapBorderWidth(RoundedButtonHandler handler, RoundedButton view)
	{
		// The cast truncates, so a width of 2.7 becomes 2.
		handler.PlatformView.BorderWidth = (int)view.BorderWidth;
	}

	/// <summary>
	/// Derives from Java.Lang.Object so Android can hold it as a native listener.
	/// </summary>
	private class ButtonClickListener : Java.Lang.Object, View.IOnClickListener
	{
		private readonly RoundedButtonHandler _handler;

		public ButtonClickListener(RoundedButtonHandler handler)
		{
			_handler = handler;
		}

		public void OnClick(View? v)
		{
			RoundedButtonHandler.OnClick(_handler.VirtualView);
		}
	}

	private class ButtonTouchListener : Java.Lang.Object, View.IOnTouchListener
	{
		private readonly RoundedButtonHandler _handler;

		public ButtonTouchListener(RoundedButtonHandler handler)
		{
			_handler = handler;
		}

		public bool OnTouch(View? v, MotionEvent? e)
		{
			// Android always supplies a MotionEvent here, so the null-forgiving operator only
			// silences the nullable warning.
			return RoundedButtonHandler.OnTouch(_handler.VirtualView, e!);
		}
	}
}
