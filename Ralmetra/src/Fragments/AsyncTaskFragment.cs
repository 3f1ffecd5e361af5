/*
 * Keeps an AsyncTask in a retained fragment so that it outlives activity recreation, and routes
 * the task's callbacks to whichever activity is attached at the time. OnAttach casts the activity
 * to Listener and hands it to the task. OnDetach clears it, so callbacks that arrive while no
 * activity is attached are dropped by the null checks in BaseAsyncTask.
 */
using System;
using Android.OS;
using Android.App;
using Android.Support.V4.App;

namespace Ralmetra.Fragments
{
	public class AsyncTaskFragment<TParams, TProgress, TResult, TAsyncTask>
		: global::Android.Support.V4.App.Fragment where TAsyncTask : AsyncTask<TParams, TProgress, TResult>
	{
		private TAsyncTask task;

		public TAsyncTask Task
		{
			get
			{
				return task;
			}
			protected set
			{
				task = value;
			}
		}

		public bool IsTaskRunning
		{
			get
			{
				if (task == null)
				{
					return false;
				}
				// Pending and Finished tasks both count as not running.
				return task.GetStatus() == AsyncTask.Status.Running;
			}
		}

		protected Listener<TParams, TProgress, TResult> CurrentListener { get; private set; }

		public override void OnAttach(Activity activity)
		{
			base.OnAttach(activity);
			// The activity must implement Listener with the same type arguments, or this cast
			// throws.
			this.CurrentListener = (Listener<TParams, TProgress, TResult>)activity;
			var baseTask = task as BaseAsyncTask<TParams, TProgress, TResult>;
			if (baseTask != null)
			{
				baseTask.Listener = CurrentListener;
			}
		}

		public override void OnDetach()
		{
			base.OnDetach();
			this.CurrentListener = null;
			var baseTask = task as BaseAsyncTask<TParams, TProgress, TResult>;
			if (baseTask != null)
			{
				baseTask.Listener = null;
			}
		}

		public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			this.RetainInstance = true;
		}

		public virtual void ExecuteTask(params TParams[] @params)
		{
			Type type = typeof(TAsyncTask);
			// TAsyncTask needs a public constructor that takes the listener alone, because it is
			// created by reflection with CurrentListener as the only argument. Calling this before
			// OnAttach passes a null listener.
			this.task = (TAsyncTask)Activator.CreateInstance(type, CurrentListener);
			this.task.Execute(@params);
		}

		/// <summary>
		/// Forwards each AsyncTask callback, which runs on the UI thread, to Listener when one is
		/// set, after running the base behaviour.
		/// </summary>
		public abstract class BaseAsyncTask<T4, T5, T6> : AsyncTask<T4, T5, T6>
		{
			public Listener<T4, T5, T6> Listener { get; set; }

			public BaseAsyncTask(Listener<T4, T5, T6> listener) : base()
			{
				this.Listener = listener;
			}

			public BaseAsyncTask(IntPtr doNotUse, global::Android.Runtime.JniHandleOwnership transfer) : base(doNotUse, transfer)
			{
			}

			protected override void OnPreExecute()
			{
				base.OnPreExecute();
				if (this.Listener != null)
				{
					this.Listener.OnPreExecute(this);
				}
			}

			protected override void OnProgressUpdate(params T5[] values)
			{
				base.OnProgressUpdate(values);
				if (this.Listener != null)
				{
					this.Listener.OnProgressUpdate(this, values);
				}
			}

			protected override void OnCancelled()
			{
				base.OnCancelled();
				if (this.Listener != null)
				{
					this.Listener.OnCancelled(this);
				}
			}

			protected override void OnPostExecute(T6 result)
			{
				base.OnPostExecute(result);
				if (this.Listener != null)
				{
					this.Listener.OnPostExecute(this, result);
				}
			}
		}

		public interface Listener<T4, T5, T6>
		{
			void OnPreExecute(BaseAsyncTask<T4, T5, T6> task);
			void OnProgressUpdate(BaseAsyncTask<T4, T5, T6> task, params T5[] values);
			void OnCancelled(BaseAsyncTask<T4, T5, T6> task);
			void OnPostExecute(BaseAsyncTask<T4, T5, T6> task, T6 result);
		}
	}
}
