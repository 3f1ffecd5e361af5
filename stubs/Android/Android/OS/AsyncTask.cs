// Stand-in for Mono.Android's Android.OS.AsyncTask (and AsyncTask<TParams, TProgress, TResult>): work run off the
// caller's thread; OnPreExecute runs at Execute, RunInBackground on the thread pool, and OnProgressUpdate,
// OnPostExecute or (once cancelled) OnCancelled on the synchronization context that Execute ran on (at once on the
// worker thread without one), as Android runs them on its main thread.
using System;
using System.Threading;
using System.Threading.Tasks;
using Android.Runtime;

namespace Android.OS
{
	public abstract class AsyncTask : Java.Lang.Object
	{
		protected AsyncTask() { }
		protected AsyncTask(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

		public enum Status
		{
			Pending,
			Running,
			Finished,
		}
	}

	public abstract class AsyncTask<TParams, TProgress, TResult> : AsyncTask
	{
		SynchronizationContext _context;
		volatile Status _status = Status.Pending;
		int _cancelled;

		protected AsyncTask() { }
		protected AsyncTask(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

		public bool IsCancelled => Volatile.Read(ref _cancelled) != 0;

		public Status GetStatus() => _status;

		protected abstract TResult RunInBackground(params TParams[] @params);

		protected virtual void OnPreExecute() { }

		protected virtual void OnProgressUpdate(params TProgress[] values) { }

		protected virtual void OnPostExecute(TResult result) { }

		protected virtual void OnCancelled() { }

		/// <summary>Runs the task; as Android's, a task runs once (a second Execute throws).</summary>
		public AsyncTask<TParams, TProgress, TResult> Execute(params TParams[] @params)
		{
			if (_status != Status.Pending)
				throw new Java.Lang.IllegalStateException("Cannot execute task: the task is already " + (_status == Status.Running ? "running." : "finished."));
			_status = Status.Running;
			_context = SynchronizationContext.Current;
			OnPreExecute();
			Task.Run(() =>
			{
				var result = default(TResult);
				try
				{
					result = RunInBackground(@params);
				}
				finally
				{
					Post(() => Finish(result));
				}
			});
			return this;
		}

		void Finish(TResult result)
		{
			_status = Status.Finished;
			if (IsCancelled)
				OnCancelled();
			else
				OnPostExecute(result);
		}

		protected void PublishProgress(params TProgress[] values)
		{
			if (!IsCancelled)
				Post(() => OnProgressUpdate(values));
		}

		/// <summary>Marks the task cancelled: OnCancelled replaces OnPostExecute; the background work is not interrupted.</summary>
		public bool Cancel(bool mayInterruptIfRunning)
		{
			if (_status == Status.Finished)
				return false;
			return Interlocked.Exchange(ref _cancelled, 1) == 0;
		}

		void Post(Action action)
		{
			if (_context == null)
				action();
			else
				_context.Post(_ => action(), null);
		}
	}
}
