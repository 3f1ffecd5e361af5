/*
 * Keeps the attached view's content clear of the soft keyboard by adjusting its bottom padding.
 * OnAttached registers a global-layout listener on the view's tree observer. On every layout pass
 * the listener estimates the keyboard height from the screen height and the visible window frame,
 * corrects it for navigation-bar and display-cutout insets by API level, subtracts the space
 * already below the view, and sets the result as bottom padding. OnDetached unregisters the same
 * listener and clears both fields.
 */
using System;
using System.Reactive;
using Android.App;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Droid.Extensions;
using Ralmetra.Mobile.Common;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.UI;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls.Platform;
using Optional;
using Optional.Collections;

namespace Ralmetra.Droid.Renderers.Effects;

public class KeyboardFullScrollPlatformEffect : PlatformEffect
{
	/// <summary>
	/// The view and listener are both kept so OnDetached can remove the exact listener it added.
	/// </summary>
	private Option<View> _view;
	private Option<KeyboardFullScrollLayoutListener> _listener;

	protected override void OnAttached()
	{
		_view = (Control ?? Container).SomeNotNull();
		// Without a view or tree observer, no listener is registered and _listener stays none.
		_view.FlatMap(v => v.ViewTreeObserver.SomeNotNull())
		     .MatchSome(vto =>
		                {
			                var _keyboardLayoutListener = new KeyboardFullScrollLayoutListener(_view);
			                vto.AddOnGlobalLayoutListener(_keyboardLayoutListener);
			                _listener = _keyboardLayoutListener.SomeNotNull();
		                }
		     );
	}

	protected override void OnDetached()
	{
		// The action runs only when both a tree observer and a listener are present; otherwise
		// detaching changes nothing.
		new Action<ViewTreeObserver, KeyboardFullScrollLayoutListener>((viewTreeObserver, listener) =>
		                                                               {
			                                                               viewTreeObserver.RemoveOnGlobalLayoutListener(listener);
			                                                               _listener.Dispose();
			                                                               _listener = Option.None<KeyboardFullScrollLayoutListener>();
			                                                               _view = Option.None<View>();
		                                                               })
			.ToFunc()
			.Some()
			.Apply(_view.FlatMap(v => v.ViewTreeObserver.SomeNotNull()))
			.Apply(_listener);
	}

	private class KeyboardFullScrollLayoutListener : Java.Lang.Object, ViewTreeObserver.IOnGlobalLayoutListener
	{
		private readonly Option<View> _view;
		private readonly IScreenInfo _screenInfo;
		private readonly IPlatformInfo _platformInfo;

		/// <summary>
		/// The services are resolved once per listener, so the container must be initialized before
		/// the effect attaches.
		/// </summary>
		public KeyboardFullScrollLayoutListener(Option<View> view)
		{
			_view = view;
			_screenInfo = IoCContainer.Instance.Resolve<IScreenInfo>();
			_platformInfo = IoCContainer.Instance.Resolve<IPlatformInfo>();
		}

		/// <summary>
		/// Runs only when both the view and the current activity's decor view are available.
		/// </summary>
		public void OnGlobalLayout()
		{
			new Action<View, FrameLayout>((view, rootView) =>
			            {
				            double keyboardHeight = 0;
				            double insetsBottom = 0;
				            var screenHeight = _screenInfo.ClientSize.Height;

				            var screenHeightWithoutKeyboard = new Rect();
				            // The frame's Bottom is the lowest window row not covered by the
				            // keyboard.
				            rootView.GetWindowVisibleDisplayFrame(screenHeightWithoutKeyboard);

				            rootView.RootWindowInsets.SomeNotNull()
				                    .MatchSome(rwi =>
				                               {
					                               // On R and later the navigation-bar inset is read
					                               // ignoring visibility; earlier versions use the
					                               // stable bottom inset. Without root insets,
					                               // insetsBottom stays 0.
					                               switch (Build.VERSION.SdkInt)
					                               {
						                               case >= BuildVersionCodes.R:
							                               var bottom = rwi.GetInsetsIgnoringVisibility(WindowInsets.Type.NavigationBars()).Bottom;
							                               insetsBottom = bottom;
							                               break;
						                               default:
							                               insetsBottom = rwi.StableInsetBottom;
							                               break;
					                               }
				                               });

				            switch (Build.VERSION.SdkInt)
				            {
					            // Example with a cutout: screenHeight 2000, frame bottom 1200,
					            // SafeInsetBottom 0, SafeInsetTop 80 gives 880. Without a cutout
					            // it gives 800, minus insetsBottom on tablets only.
					            case >= BuildVersionCodes.P:
						            rootView.RootWindowInsets
							            .SomeNotNull()
							            .FlatMap(rwi => rwi.DisplayCutout.SomeNotNull())
							            .Match(some: displayCutout =>
							                         {
								                         keyboardHeight = displayCutout.SafeInsetBottom <= 0
									                         ? screenHeight + displayCutout.SafeInsetTop - screenHeightWithoutKeyboard.Bottom
									                         : screenHeight + displayCutout.SafeInsetBottom - screenHeightWithoutKeyboard.Bottom;
							                         },
							                   none: () =>
							                         {
								                         keyboardHeight = screenHeight - screenHeightWithoutKeyboard.Bottom;
								                         if (_platformInfo.IsTablet)
								                         {
									                         keyboardHeight -= insetsBottom;
								                         }
							                         });
						            break;
					            // Before P the navigation inset is subtracted on phones only, the
					            // reverse of the no-cutout case above.
					            default:
						            keyboardHeight = screenHeight - screenHeightWithoutKeyboard.Bottom;
						            if (_platformInfo.IsTablet == false)
						            {
							            keyboardHeight -= insetsBottom;
						            }

						            break;
				            }

				            var location = 0.0;
				            // Negative heights clamp to 0, so with the keyboard hidden location
				            // stays 0 and the padding returns to 0.
				            keyboardHeight = Math.Max(0, keyboardHeight);
				            if (keyboardHeight > 0)
				            {
					            int[] locations = new int[2];
					            view.GetLocationOnScreen(locations);
					            // location is the space between the view's bottom and the root's
					            // bottom, less the navigation inset. Example: root 2000, view 1500
					            // at top 300, inset 100 gives 100; with keyboard 800 the padding
					            // becomes 700.
					            location = (rootView.Height - view.Height - locations[1]) - insetsBottom;
				            }

				            var paddingBottom = view.PaddingBottom;
				            var newPaddingBottom = (int)(keyboardHeight - location);

				            // SetPadding triggers another layout pass and so this listener again;
				            // the comparison stops that from repeating once the padding is stable.
				            if (paddingBottom != newPaddingBottom)
				            {
					            view.SetPadding(view.PaddingLeft, view.PaddingTop, view.PaddingRight, newPaddingBottom);
					            // The measure is invalidated on the view's grandparent, when the
					            // parent and grandparent exist.
					            view.Parent.SomeNotNull()
					                .FlatMap(p => (p.Parent as View).SomeNotNull())
					                .MatchSome(v => Microsoft.Maui.Platform.ViewExtensions.InvalidateMeasure(v, null));
				            }
			            })
				.ToFunc()
				.Some()
				.Apply(_view)
				.Apply(Microsoft.Maui.ApplicationModel.Platform.CurrentActivity.SomeNotNull().GetDecorView());
		}
	}
}
