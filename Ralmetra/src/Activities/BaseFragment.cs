/*
 * Base for support-library fragments that logs each lifecycle callback under the runtime type name
 * and tracks attachment, view destruction and saved-state flags for subclasses. OnActivityCreated
 * keeps a weak reference to the application context, which UseApplicationContext later hands to
 * actions. The ExecuteIfViewExists helpers run an action only when the target view exists. Two
 * services are resolved from the IoC container on every access, and the dialog service is resolved
 * once per instance.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Support.V4.Content;
using Android.Views;
using Ralmetra.AudioServices;
using Ralmetra.Extensions;
using Ralmetra.Mobile.I18n;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.UI;
using Ralmetra.Reader.Native.Platforms.Monodroid;
using System;
using Fragment = Android.Support.V4.App.Fragment;
using View = global::Android.Views.View;

namespace Ralmetra.Activities
{
	public abstract class BaseFragment : Fragment
	{
		/// <summary>
		/// Weak, so the fragment holds no strong reference to the context; it stays null until
		/// OnActivityCreated runs.
		/// </summary>
		protected WeakReference<Context> _appContext;
		/// <summary>
		/// True from OnAttach until OnDetach.
		/// </summary>
		protected bool _isAttached;
		/// <summary>
		/// True from OnDestroyView until the next OnCreateView.
		/// </summary>
		protected bool _isViewDestroyed;
		/// <summary>
		/// Set in OnSaveInstanceState and cleared again in OnActivityCreated.
		/// </summary>
		protected bool _isInstanceStateSaved;

		#region Services

		/// <summary>
		/// Resolved again on each read, as is ScheduleProvider.
		/// </summary>
		protected ICountryLocalize CountryLocalize => IoCContainer.Instance.Resolve<ICountryLocalize>();
		protected IScheduleProvider ScheduleProvider => IoCContainer.Instance.Resolve<IScheduleProvider>();
		/// <summary>
		/// A field initializer, so unlike the two properties above it is resolved once, when the
		/// fragment instance is constructed.
		/// </summary>
		protected IAndroidDialogService DialogService = IoCContainer.Instance.Resolve<IAndroidDialogService>();

		#endregion

		public BaseFragment() : base()
		{
		}

		/// <summary>
		/// Used by the Android runtime to wrap an existing Java object.
		/// </summary>
		public BaseFragment(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
		{
		}

		/// <summary>
		/// Searches only the fragment's root view, so it does nothing before OnCreateView or after
		/// the view is gone, or when resId is not found.
		/// </summary>
		protected void ExecuteIfViewExists<T>(int resId, Action<T> action) where T : View
		{
			if (View == null)
			{
				return;
			}

			var view = View.FindViewById<T>(resId);

			if (view != null)
			{
				action(view);
			}
		}

		/// <summary>
		/// Runs the action with the application context that OnActivityCreated keeps, while it is
		/// still there and is a TContext.
		/// </summary>
		protected void UseApplicationContext<TContext>(Action<TContext> action) where TContext : Context
		{
			if (_appContext != null && _appContext.TryGetTarget(out var context) && context is TContext applicationContext)
			{
				action(applicationContext);
			}
		}

		/// <summary>
		/// Overload for a view already in hand; it only checks for null.
		/// </summary>
		protected void ExecuteIfViewExists<T>(T view, Action<T> action) where T : View
		{
			if (view != null)
			{
				action(view);
			}
		}

		public override void OnCreate(Bundle savedInstanceState)
		{
			global::Android.Util.Log.Verbose(GetType().Name, "OnCreate");
			base.OnCreate(savedInstanceState);
		}

		public override void OnActivityCreated(Bundle p0)
		{
			global::Android.Util.Log.Verbose(GetType().Name, "OnActivityCreated");
			base.OnActivityCreated(p0);

			// A newly created activity means any earlier saved state no longer applies.
			_isInstanceStateSaved = false;
			// The application context is taken instead of the activity, so later users do not hold
			// on to this activity.
			_appContext = new WeakReference<Context>(Activity.ApplicationContext);

			// On touch-screen devices, the root view is passed to RemoveFocusableAttributes once
			// the activity exists.
			if (DeviceHardwareUtils.IsTouchScreen)
			{
				View.RemoveFocusableAttributes();
			}
		}

		public override void OnAttach(Activity activity)
		{
			global::Android.Util.Log.Verbose(GetType().Name, "OnAttach");
			base.OnAttach(activity);

			_isAttached = true;
		}

		public override void OnDetach()
		{
			global::Android.Util.Log.Verbose(GetType().Name, "OnDetach");
			base.OnDetach();

			_isAttached = false;
		}

		public override void OnSaveInstanceState(Bundle outState)
		{
			// Set before the base call so the flag is already true while saving runs.
			_isInstanceStateSaved = true;
			base.OnSaveInstanceState(outState);
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			global::Android.Util.Log.Verbose(GetType().Name, "OnCreateView");
			// Cleared before the view is built, so subclasses see false during their own
			// OnCreateView.
			_isViewDestroyed = false;
			return base.OnCreateView(inflater, container, savedInstanceState);
		}

		public override void OnDestroyView()
		{
			global::Android.Util.Log.Verbose(GetType().Name, "OnDestroyView");
			// Set before the base teardown runs.
			_isViewDestroyed = true;
			base.OnDestroyView();
		}

		public override void OnHiddenChanged(bool hidden)
		{
			global::Android.Util.Log.Verbose(GetType().Name, $"OnHiddenChanged {hidden}");
			base.OnHiddenChanged(hidden);
		}

		public override void OnResume()
		{
			global::Android.Util.Log.Verbose(GetType().Name, $"OnResume");
			base.OnResume();
		}

		public override void OnPause()
		{
			global::Android.Util.Log.Verbose(GetType().Name, $"OnPause");
			base.OnPause();
		}

		public override void OnStop()
		{
			global::Android.Util.Log.Verbose(GetType().Name, $"OnStop");
			base.OnStop();
		}

		public override void OnStart()
		{
			global::Android.Util.Log.Verbose(GetType().Name, $"OnStart");
			base.OnStart();
		}
	}
}
