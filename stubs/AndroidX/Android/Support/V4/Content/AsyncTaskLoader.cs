// Stand-in for the Support Library's Android.Support.V4.Content.AsyncTaskLoader: a loader whose ForceLoad runs
// LoadInBackground on the thread pool and delivers the result on the synchronization context that asked for it
// (at once on the worker thread without one); a result arriving after a cancel or reset goes to OnCanceled.
using System;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.Runtime;

namespace Android.Support.V4.Content
{
	public abstract class AsyncTaskLoader : Loader
	{
		int _generation;

		protected AsyncTaskLoader(Context context) : base(context) { }

		protected AsyncTaskLoader(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

		public abstract Java.Lang.Object LoadInBackground();

		public virtual void OnCanceled(Java.Lang.Object data) { }

		public bool CancelLoad()
		{
			Interlocked.Increment(ref _generation);
			return true;
		}

		protected override void OnForceLoad()
		{
			var generation = Interlocked.Increment(ref _generation);
			var context = SynchronizationContext.Current;
			Task.Run(() =>
			{
				var data = LoadInBackground();
				void Deliver()
				{
					if (generation != Volatile.Read(ref _generation) || IsReset || IsAbandoned)
						OnCanceled(data);
					else
						DeliverResult(data);
				}
				if (context == null)
					Deliver();
				else
					context.Post(_ => Deliver(), null);
			});
		}

		protected override void OnReset()
		{
			base.OnReset();
			CancelLoad();
		}
	}
}
