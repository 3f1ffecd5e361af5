// Stand-in for the Support Library's Android.Support.V4.Content.Loader: loads data for an activity's loader manager
// and delivers it to the listener the manager registered; started, stopped and reset by the manager.
using System;
using Android.Content;
using Android.Runtime;

namespace Android.Support.V4.Content
{
	public class Loader : Java.Lang.Object
	{
		internal Action<Loader, Java.Lang.Object> Listener { get; set; }

		public Loader(Context context)
		{
			Context = context.ApplicationContext ?? context;
		}

		protected Loader(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

		public Context Context { get; }

		public int Id { get; internal set; }

		public bool IsStarted { get; private set; }

		public bool IsReset { get; private set; } = true;

		public bool IsAbandoned { get; private set; }

		public void StartLoading()
		{
			IsStarted = true;
			IsReset = false;
			IsAbandoned = false;
			OnStartLoading();
		}

		public void StopLoading()
		{
			IsStarted = false;
			OnStopLoading();
		}

		public void Abandon()
		{
			IsAbandoned = true;
			OnAbandon();
		}

		public void Reset()
		{
			OnReset();
			IsReset = true;
			IsStarted = false;
			IsAbandoned = false;
		}

		public void ForceLoad() => OnForceLoad();

		/// <summary>Hands the data to the manager's listener (which tells the callbacks' OnLoadFinished).</summary>
		public virtual void DeliverResult(Java.Lang.Object data) => Listener?.Invoke(this, data);

		protected virtual void OnStartLoading() { }

		protected virtual void OnStopLoading() { }

		protected virtual void OnAbandon() { }

		protected virtual void OnReset() { }

		protected virtual void OnForceLoad() { }
	}
}
