/*
 * Renders a tappable element as a plain Android view and runs the element's command on the view's
 * click event. TappableViewImpl supplies clickability and the ripple background. OnElementChanged
 * detaches the click handler for the old element and reattaches it for the new one, reusing the
 * view if one exists. Only the borderless flag is forwarded on property changes.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Ralmetra.Controls;
using Optional;
using Optional.Linq;
using Optional.Unsafe;
using Xamarin.Forms.Platform.Android;


namespace Ralmetra.Droid.Renderers
{
	[Preserve(AllMembers = true)]
	public class TappableViewRenderer : ViewRenderer<TappableView, View>
	{
		private TappableViewImpl? _tappableViewImpl;
		public TappableViewRenderer(Context? context) : base(context)
		{
		}

		protected override void OnElementChanged(ElementChangedEventArgs<TappableView> e)
		{
			base.OnElementChanged(e);
			if (e.OldElement != null)
			{
				Control.Click -= ControlOnClick;
			}

			if (e.NewElement == null)
			{
				return;
			}

			if (Control == null)
			{
				SetNativeControl(new View(Context));
			}

			// A new helper for each element reapplies the background, so a reused view starts from
			// the default ripple.
			_tappableViewImpl = new TappableViewImpl(Control!);
			Control!.Click += ControlOnClick;
		}

		protected override void OnElementPropertyChanged(object? sender, PropertyChangedEventArgs e)
		{
			base.OnElementPropertyChanged(sender, e);
			if (e.PropertyName == BaseTappableView.BorderlessEffectProperty.PropertyName)
			{
				_tappableViewImpl!.BorderlessEffect = Element!.BorderlessEffect;
			}
		}

		private void ControlOnClick(object? sender, EventArgs e)
		{
			// Runs the command only when it is set and CanExecute accepts the current
			// CommandParameter.
			Element!.Command.SomeNotNull()
				.Where(cmd => cmd.CanExecute(Element.CommandParameter))
				.MatchSome(cmd => cmd.Execute(Element.CommandParameter));
		}
	}
}
