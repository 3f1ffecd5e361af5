// Stand-in for Xamarin.Google.Android.Material's BaseTransientBottomBar: a bar shown at the bottom of a
// view for a while (its view a SnackbarBaseLayout), telling its callbacks when it is shown and dismissed
// (and why); a timed bar goes on the thread that showed it (the main thread).
using System.Collections.Generic;
using System.Threading;
using Android.Views;

namespace Google.Android.Material.Snackbar
{
	public abstract partial class BaseTransientBottomBar : Java.Lang.Object
	{
		public const int LengthIndefinite = -2;
		public const int LengthShort = -1;
		public const int LengthLong = 0;

		const int DismissEventAction = 1;
		const int DismissEventTimeout = 2;
		const int DismissEventManual = 3;

		readonly List<BaseCallback> _callbacks = new List<BaseCallback>();
		readonly ViewGroup _parent;
		readonly int _duration;
		Timer _timer;
		bool _shown;

		protected BaseTransientBottomBar(ViewGroup parent, View content, int duration)
		{
			_parent = parent;
			View = content;
			_duration = duration;
		}

		public View View { get; }

		public bool IsShown => _shown;

		public void AddCallback(BaseCallback callback) => _callbacks.Add(callback);

		/// <summary>Puts the bar's view in its parent; a timed bar (2.75 s long, 1.5 s short) dismisses itself on the showing thread's loop.</summary>
		public void Show()
		{
			if (_shown)
			{
				return;
			}

			_shown = true;
			_parent?.AddView(View);
			foreach (var callback in _callbacks.ToArray())
			{
				callback.OnShown(this);
			}

			if (_duration != LengthIndefinite)
			{
				var loop = SynchronizationContext.Current;
				_timer = new Timer(_ =>
				{
					if (loop == null)
						Dismiss(DismissEventTimeout);
					else
						loop.Post(__ => Dismiss(DismissEventTimeout), null);
				}, null, _duration == LengthShort ? 1500 : 2750, Timeout.Infinite);
			}
		}

		public void Dismiss() => Dismiss(DismissEventManual);

		protected void DismissAfterAction() => Dismiss(DismissEventAction);

		void Dismiss(int dismissEvent)
		{
			lock (_callbacks)
			{
				if (!_shown)
				{
					return;
				}

				_shown = false;
			}

			_timer?.Dispose();
			_parent?.RemoveView(View);
			foreach (var callback in _callbacks.ToArray())
			{
				callback.OnDismissed(this, dismissEvent);
			}
		}

		/// <summary>The view of a bar.</summary>
		public partial class SnackbarBaseLayout : global::Android.Widget.FrameLayout
		{
			public SnackbarBaseLayout(global::Android.Content.Context context) : base(context) { }
		}

		public abstract partial class BaseCallback : Java.Lang.Object
		{
			public virtual void OnDismissed(Java.Lang.Object transientBottomBar, int @event) { }

			public virtual void OnShown(Java.Lang.Object transientBottomBar) { }
		}
	}
}
