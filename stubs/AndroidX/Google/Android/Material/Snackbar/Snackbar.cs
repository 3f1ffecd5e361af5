// Stand-in for Xamarin.Google.Android.Material's Snackbar: a bar (a SnackbarLayout) with a message (a text view whose id is
// the app's "snackbar_text" resource id) and at most one action button; tapping the action runs it and
// dismisses the bar.
using System;
using Android.Views;
using Android.Widget;

namespace Google.Android.Material.Snackbar
{
	public partial class Snackbar : BaseTransientBottomBar
	{
		global::Android.Widget.Button _actionView;

		Snackbar(ViewGroup parent, View content, int duration) : base(parent, content, duration) { }

		public static Snackbar Make(View view, string text, int duration)
		{
			var context = view.Context;
			var content = new SnackbarLayout(context);
			var message = new TextView(context) { Text = text };
			message.Id = context.Resources.GetIdentifier("snackbar_text", "id", context.PackageName);
			content.AddView(message);
			return new Snackbar(view as ViewGroup ?? view.Parent, content, duration);
		}

		public Snackbar SetActionTextColor(global::Android.Graphics.Color color)
		{
			_actionView?.SetTextColor(color);
			ActionTextColor = color;
			return this;
		}

		public global::Android.Graphics.Color ActionTextColor { get; private set; }

		public Snackbar SetAction(string text, Action<View> clickHandler)
		{
			if (_actionView == null)
			{
				_actionView = new global::Android.Widget.Button(View.Context);
				((ViewGroup)View).AddView(_actionView);
				_actionView.Click += (sender, args) =>
				{
					ActionClick?.Invoke(_actionView);
					DismissAfterAction();
				};
			}

			_actionView.Text = text;
			_actionView.SetTextColor(ActionTextColor);
			ActionClick = clickHandler;
			return this;
		}

		Action<View> ActionClick { get; set; }

		public partial class SnackbarLayout : SnackbarBaseLayout
		{
			public SnackbarLayout(global::Android.Content.Context context) : base(context) { }
		}
	}
}
