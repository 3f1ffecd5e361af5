// Stand-in for the Support Library's Android.Support.V4.App.Fragment (its lifecycle and the older app's members):
// added to an activity it is attached and created, its view made (and told so), then told the activity is created, started and
// resumed; removed, it is paused and stopped, its view destroyed, then destroyed and detached. It keeps whether it
// is added, hidden, retained and visible to the user, its loader manager, and starts activities for results
// through its activity.
using System;
using Android.Content;
using Android.OS;

namespace Android.Support.V4.App
{
	public partial class Fragment
	{
		LoaderManager _loaderManager;

		public bool IsAdded { get; private set; }

		public bool IsHidden { get; private set; }

		public bool IsResumed { get; private set; }

		public bool IsVisible => IsAdded && !IsHidden && View != null;

		public bool IsDetached => !IsAdded;

		public bool RetainInstance { get; set; }

		public bool UserVisibleHint { get; set; } = true;

		public LoaderManager LoaderManager => _loaderManager ??= new LoaderManager();

		public Context Context => Activity;

		public Android.Content.Res.Resources Resources => Activity?.Resources;

		public string GetString(int resId) => Activity.GetString(resId);

		public virtual void OnCreate(Bundle savedInstanceState) { }

		public virtual void OnViewCreated(Android.Views.View view, Bundle savedInstanceState) { }

		public virtual void OnActivityCreated(Bundle savedInstanceState) { }

		public virtual void OnStart() { }

		public virtual void OnResume() { }

		public virtual void OnPause() { }

		public virtual void OnStop() { }

		public virtual void OnHiddenChanged(bool hidden) { }

		public virtual void OnActivityResult(int requestCode, int resultCode, Intent data) { }

		public void StartActivity(Intent intent) => Activity.StartActivity(intent);

		public void StartActivityForResult(Intent intent, int requestCode) => Activity.StartActivityForResult(intent, requestCode);

		internal override void DispatchCreate()
		{
			IsAdded = true;
			OnAttach(Activity);
			OnCreate(InitialSavedState);
		}

		internal override void DispatchActivityCreated()
		{
			if (View != null)
				OnViewCreated(View, InitialSavedState);
			OnActivityCreated(InitialSavedState);
			OnStart();
			IsResumed = true;
			OnResume();
		}

		internal override void DispatchStop()
		{
			if (IsResumed)
			{
				IsResumed = false;
				OnPause();
			}
			OnStop();
		}

		internal override void DispatchDetach()
		{
			IsAdded = false;
			OnDetach();
		}

		/// <summary>Hides or shows the fragment (a transaction's Hide/Show), telling it so.</summary>
		internal void SetHidden(bool hidden)
		{
			if (IsHidden == hidden)
				return;
			IsHidden = hidden;
			OnHiddenChanged(hidden);
		}
	}
}
