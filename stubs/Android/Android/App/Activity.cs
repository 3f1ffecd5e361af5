// Stand-in for Mono.Android's Android.App.Activity members beyond the lifecycle: results between
// activities (the host stand-in starts the activity asked for and, when it finishes, hands its
// result to the caller's OnActivityResult), saved state and finishing, the window with the
// content view.
using System;
using System.Threading;
using Android.Content;
using Android.OS;
using Android.Views;

namespace Android.App
{
	public partial class Activity
	{
		/// <summary>Raised on StartActivityForResult (the caller, the intent, the request code) for the host stand-in.</summary>
		internal static event Action<Activity, Intent, int> ActivityForResultRequested;

		/// <summary>Raised when an activity finishes, for the host stand-in to end it and hand on its result.</summary>
		internal static event Action<Activity> FinishRequested;

		internal Result ResultCode { get; private set; } = Result.Canceled;
		internal Intent ResultData { get; private set; }

		Android.Views.Window _window;
		SynchronizationContext _uiContext;

		/// <summary>The host records the main thread's context when it creates the activity.</summary>
		internal SynchronizationContext UiContext => _uiContext ??= SynchronizationContext.Current;

		/// <summary>Runs the action now on the main thread, else posts it there (as Android's).</summary>
		public void RunOnUiThread(Action action)
		{
			var context = UiContext;
			if (context == null || context == SynchronizationContext.Current)
			{
				action();
			}
			else
			{
				context.Post(_ => action(), null);
			}
		}

		public Android.Content.PM.ScreenOrientation RequestedOrientation { get; set; } = Android.Content.PM.ScreenOrientation.Unspecified;

		/// <summary>The last transition asked for (enter and exit animation ids); nothing is animated.</summary>
		internal (int Enter, int Exit) PendingTransition { get; private set; }

		public void OverridePendingTransition(int enterAnim, int exitAnim) => PendingTransition = (enterAnim, exitAnim);

		public IWindowManager WindowManager => (IWindowManager)GetSystemService(WindowService);

		public View CurrentFocus => FindFocused(Window.DecorView);

		static View FindFocused(View view)
		{
			if (view.IsFocused)
			{
				return view;
			}

			if (view is ViewGroup group)
			{
				for (var i = 0; i < group.ChildCount; i++)
				{
					var focused = FindFocused(group.GetChildAt(i));
					if (focused != null)
					{
						return focused;
					}
				}
			}

			return null;
		}

		public virtual bool DispatchTouchEvent(MotionEvent ev) => Window.DecorView.DispatchTouchEvent(ev);

		/// <summary>As Android's: the back key's release is a back press; other keys are not handled here.</summary>
		public virtual bool OnKeyDown(Keycode keyCode, KeyEvent e) => keyCode == Keycode.Back;

		public virtual bool OnKeyUp(Keycode keyCode, KeyEvent e)
		{
			if (keyCode != Keycode.Back)
			{
				return false;
			}

			OnBackPressed();
			return true;
		}

		public virtual void OnWindowFocusChanged(bool hasFocus) { }

		public virtual void OnConfigurationChanged(Android.Content.Res.Configuration newConfig) { }

		public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults) { }

		public void RequestPermissions(string[] permissions, int requestCode)
		{
			PermissionsRequested?.Invoke(this, permissions, requestCode);
		}

		/// <summary>Raised on RequestPermissions for the host, which answers through OnRequestPermissionsResult.</summary>
		internal static event Action<Activity, string[], int> PermissionsRequested;

		public Android.Views.Window Window => _window ??= new Android.Views.Window(this);

		public virtual void SetContentView(int layoutResID) =>
			SetContentView(Android.Views.LayoutInflater.From(this).Inflate(layoutResID, null));

		public virtual void SetContentView(Android.Views.View view)
		{
			var content = Window.ContentParent;
			content.RemoveAllViews();
			content.AddView(view);
		}

		public Android.Views.View FindViewById(int id) => Window.DecorView.FindViewById(id);

		public T FindViewById<T>(int id) where T : Android.Views.View => Window.DecorView.FindViewById<T>(id);

		public bool IsFinishing { get; private set; }

		/// <summary>Whether the activity is the first of its task (the host stand-in sets it for the one it launches).</summary>
		public bool IsTaskRoot { get; internal set; }
		public bool IsDestroyed { get; internal set; }
		public virtual bool IsChangingConfigurations => false;

		public override Context ApplicationContext => Application.Context ?? this;

		public Application Application => Application.Context as Application;

		public virtual void StartActivityForResult(Intent intent, int requestCode)
		{
			StartedActivities.Add(intent);
			ActivityForResultRequested?.Invoke(this, intent, requestCode);
		}

		public void SetResult(Result resultCode) => SetResult(resultCode, null);

		public void SetResult(Result resultCode, Intent data)
		{
			ResultCode = resultCode;
			ResultData = data;
		}

		public virtual void Finish()
		{
			if (IsFinishing)
			{
				return;
			}

			IsFinishing = true;
			FinishRequested?.Invoke(this);
		}

		protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }

		protected virtual void OnSaveInstanceState(Bundle outState) { }

		protected virtual void OnRestoreInstanceState(Bundle savedInstanceState) { }

		protected virtual void OnPostCreate(Bundle savedInstanceState) { }

		protected virtual void OnRestart() { }
	}
}
