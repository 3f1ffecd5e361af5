using System;
using Android.App;
using View = global::Android.Views.View;

namespace Ralmetra.Helpers
{
	/// <summary>
	/// Shows and hides an activity's system bars through an anchor view; the flags say what hiding takes away. Subclasses do the showing and hiding and raise VisibilityChanged as the bars come and go.
	/// </summary>
	public abstract class SystemUiHiderBase
	{
		protected readonly Activity _activity;
		protected readonly View _anchorView;
		protected readonly int _flags;

		/// <summary>Raised with the bars' new state; a delegate field so the subclass that hears the system can raise it.</summary>
		public EventHandler<SystemUiHider.VisiblityChangeEventArgs> VisibilityChanged;

		protected SystemUiHiderBase(Activity activity, View anchorView, int flags)
		{
			_activity = activity;
			_anchorView = anchorView;
			_flags = flags;
		}

		public abstract void Setup();

		public abstract void Hide();

		public abstract void Show();

		public abstract bool IsVisible { get; }

		public void Toggle()
		{
			if (IsVisible)
			{
				Hide();
			}
			else
			{
				Show();
			}
		}
	}

	/// <summary>
	/// The state the system bars hider's VisibilityChanged tells.
	/// </summary>
	public static class SystemUiHider
	{
		public class VisiblityChangeEventArgs : EventArgs
		{
			public VisiblityChangeEventArgs(bool visible)
			{
				Visible = visible;
			}

			public bool Visible { get; }
		}
	}
}
