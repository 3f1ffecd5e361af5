// Stand-in for Mono.Android's Android.App.Activity members beyond the lifecycle: results between
// activities (the host stand-in starts the activity asked for and, when it finishes, hands its
// result to the caller's OnActivityResult), saved state and finishing.
using System;
using Android.Content;
using Android.OS;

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

		public bool IsFinishing { get; private set; }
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
