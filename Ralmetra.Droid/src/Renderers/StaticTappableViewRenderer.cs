/*
 * Turns a touch on a plain Android view into the element's command, but only when the finger lifts
 * close to where it went down. Down stores the start point in _initTouchLocation, and Up compares
 * against it and then clears it. TappableViewImpl makes the view clickable and gives it its ripple
 * background.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Ralmetra.Controls;
using Optional;
using Optional.Linq;
using Optional.Unsafe;
using Xamarin.Forms.Platform.Android;
using ComponentModel = System.ComponentModel;

namespace Ralmetra.Droid.Renderers
{
	[Preserve(AllMembers = true)]
	public class StaticTappableViewRenderer : ViewRenderer<StaticTappableView, View>, View.IOnTouchListener
	{
		/// <summary>
		/// Converted to pixels before being compared against raw MotionEvent coordinates.
		/// </summary>
		private const int TouchTapMoveThresholdDp = 10;

		private TappableViewImpl? _tappableViewImpl;
		/// <summary>
		/// Set on Down and cleared on every Up, so an Up with no stored Down runs nothing.
		/// </summary>
		private Option<(float, float)> _initTouchLocation;

		public StaticTappableViewRenderer(Context? context) : base(context)
		{
		}

		protected override void OnElementChanged(ElementChangedEventArgs<StaticTappableView> e)
		{
			base.OnElementChanged(e);
			if (e.OldElement != null)
			{
				Control.SetOnTouchListener(null);
			}

			if (e.NewElement == null)
			{
				return;
			}

			if (Control == null)
			{
				SetNativeControl(new View(Context));
			}

			// A fresh helper for each new element. It marks the view clickable, which lets the
			// view take the Down event, so later Up events still reach OnTouch.
			_tappableViewImpl = new TappableViewImpl(Control!);
			Control!.SetOnTouchListener(this);
		}

		protected override void OnElementPropertyChanged(object? sender, ComponentModel.PropertyChangedEventArgs e)
		{
			base.OnElementPropertyChanged(sender, e);
			if (e.PropertyName == BaseTappableView.BorderlessEffectProperty.PropertyName)
			{
				_tappableViewImpl!.BorderlessEffect = Element!.BorderlessEffect;
			}
		}

		public bool OnTouch(View? v, MotionEvent? e)
		{
			// False lets the view's own touch handling run as well; only a recognized tap returns
			// true.
			var result = false;
			if (e!.Action == MotionEventActions.Down)
			{
				_initTouchLocation = (e.GetX(), e.GetY()).Some();
			}
			else if (e.Action == MotionEventActions.Up)
			{
				_initTouchLocation.MatchSome(initTouchLocation =>
				{
					var touchUpLocationX = e.GetX();
					var touchUpLocationY = e.GetY();
					var touchTapMoveThresholdPx = Context!.ToPixels(TouchTapMoveThresholdDp);
					// Both axes must move less than the threshold. At density 3 the threshold is
					// 30 px: a move of 20 px by 5 px is a tap, while a 35 px move on either axis
					// is not.
					if (Math.Abs(touchUpLocationX - initTouchLocation.Item1) < touchTapMoveThresholdPx &&
						Math.Abs(touchUpLocationY - initTouchLocation.Item2) < touchTapMoveThresholdPx)
					{
						// The command runs only if it is set and CanExecute accepts the parameter;
						// the event counts as handled even when the command does not run.
						Element!.Command.SomeNotNull()
							.Where(cmd => cmd.CanExecute(Element.CommandParameter))
							.MatchSome(cmd => cmd.Execute(Element.CommandParameter));

						result = true;
					}

				});
				_initTouchLocation = Option.None<(float, float)>();

			}

			return result;
		}
	}
}
