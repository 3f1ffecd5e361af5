/*
 * Hides and shows the system bars through View.SystemUiVisibility flag sets that are computed once
 * from the constructor's flags. Hide and Show only write those flags to the anchor view. The
 * listener registered in Setup reacts to what the system reports: it updates Visible, raises
 * VisibilityChanged and, below API 16, also toggles the action bar and the window's fullscreen
 * flag. Setup must be called for any reported change to be observed.
 */
using System;
using Android.Views;
using Android.App;
using Android.OS;
using View = global::Android.Views.View;

namespace Ralmetra.Helpers
{
	public class SystemUiHiderHoneycomb : SystemUiHiderBase
	{
		/// <summary>
		/// Bit masks tested against the inherited _flags in the constructor.
		/// </summary>
		private const int FlagFullscreen = 2;
		private const int FlagHideNavigation = 6;

		protected int _showFlags;
		protected int _hideFlags;
		/// <summary>
		/// Flags whose presence in a reported visibility value means the system UI counts as
		/// hidden. LowProfile is always included.
		/// </summary>
		protected int _testFlags;
		protected bool _visible = true;

		private SystemUiHiderHoneycomb.OnSystemUiVisibilityChangeListener _systemUiVisiblityChangeListener;

		public int ShowFlags {
			get {
				return _showFlags;
			}
		}

		public int HideFlags {
			get {
				return _hideFlags;
			}
		}

		public int TestFlags {
			get {
				return _testFlags;
			}
		}

		public Boolean Visible {
			get {
				return _visible;
			}
			set {
				_visible = value;
			}
		}

		public Activity Activity {
			get {
				return _activity;
			}
		}

		public View AnchorView {
			get {
				return _anchorView;
			}
		}

		public SystemUiHiderHoneycomb (Activity activity, View anchorView, int flags) : base(activity, anchorView, flags)
		{
			_systemUiVisiblityChangeListener = new OnSystemUiVisibilityChangeListener(this);
			_showFlags = (int)SystemUiFlags.Visible;
			_hideFlags = (int)SystemUiFlags.LowProfile;
			_testFlags = (int)SystemUiFlags.LowProfile;
			// Example: flags 4 enters only the navigation branch below. Because 6 includes bit 2,
			// flags 2 enters both this branch and that one.
			if ((((uint)_flags) & (uint)FlagFullscreen) != 0) {
				_showFlags |= (int)SystemUiFlags.LayoutFullscreen;
				_hideFlags |= (int)(SystemUiFlags.LayoutFullscreen | SystemUiFlags.Fullscreen);
			}
			if ((((uint)_flags) & (uint)FlagHideNavigation) != 0) {
				_showFlags |= (int)SystemUiFlags.LayoutHideNavigation;
				_hideFlags |= (int)(SystemUiFlags.LayoutHideNavigation | SystemUiFlags.HideNavigation);
				_testFlags |= (int)SystemUiFlags.HideNavigation;
			}
		}

		public override void Setup (){
			// Until this runs, no visibility change is observed, so Visible and VisibilityChanged
			// stay unchanged.
			_anchorView.SetOnSystemUiVisibilityChangeListener(_systemUiVisiblityChangeListener);
		}

		public override void Hide (){
			// Hide and Show only request a state. Visible is updated later, by the listener, when
			// the system reports the change.
			_anchorView.SystemUiVisibility = (StatusBarVisibility)_hideFlags;
		}

		public override void Show (){
			_anchorView.SystemUiVisibility = (StatusBarVisibility)_showFlags;
		}

		public override Boolean IsVisible {
			get {
				return _visible;
			}
		}

		public void FireVisibilityChanged(Boolean visible)
		{
			if (VisibilityChanged != null) {
				VisibilityChanged(this, new SystemUiHider.VisiblityChangeEventArgs(visible));
			}
		}

		public class OnSystemUiVisibilityChangeListener : Java.Lang.Object, View.IOnSystemUiVisibilityChangeListener
		{
			SystemUiHiderHoneycomb _systemUiHider;

			public OnSystemUiVisibilityChangeListener (SystemUiHiderHoneycomb systemUiHider)
			{
				_systemUiHider = systemUiHider;
			}

			public void OnSystemUiVisibilityChange (StatusBarVisibility visibility)
			{
				// Any test flag present in the reported value is treated as hidden.
				if (((int)visibility & _systemUiHider.TestFlags) != 0) {
					// Below API 16, the action bar and the window's fullscreen flag are also
					// toggled directly.
					if ((int)Build.VERSION.SdkInt < 16) {
						if (_systemUiHider.Activity.ActionBar != null) {
							_systemUiHider.Activity.ActionBar.Hide ();
						}
						_systemUiHider.Activity.Window.SetFlags (WindowManagerFlags.Fullscreen, WindowManagerFlags.Fullscreen);
					}

					// The event is raised before Visible is updated, so handlers reading IsVisible
					// still see the previous value.
					_systemUiHider.FireVisibilityChanged (false);
					_systemUiHider.Visible = false;
				} else {
					// Re-applies the show flags, so the layout flags stay set after the system
					// reveals its bars.
					_systemUiHider.AnchorView.SystemUiVisibility = (StatusBarVisibility)_systemUiHider.ShowFlags;
					if ((int)Build.VERSION.SdkInt < 16) {
						if (_systemUiHider.Activity.ActionBar != null) {
							_systemUiHider.Activity.ActionBar.Show ();
						}
						_systemUiHider.Activity.Window.SetFlags (0, WindowManagerFlags.Fullscreen);
					}

					_systemUiHider.FireVisibilityChanged (true);
					_systemUiHider.Visible = true;
				}
			}
		}
	}
}
