/*
 * Specializes the retained task fragment for a login task that also needs a Context. The
 * listener-only ExecuteTask is therefore blocked, and callers must use the overload that takes a
 * Context.
 */
using System;
using Android.OS;
using Android.Content;
using Ralmetra.AsyncTasks;
using Ralmetra.AsyncTasks.Results;

namespace Ralmetra.Fragments
{
	public class PlayLoginAsyncTaskFragment : AsyncTaskFragment<Java.Lang.Void, Java.Lang.Integer, PlayLoginAsyncTaskResult, PlayLoginAsyncTask>
	{
		public new const string Tag = "PlayLoginFragment";

		public override void ExecuteTask(params Java.Lang.Void[] @params)
		{
			throw new NotSupportedException("Use ExecuteTask(Context) instead");
		}

		public void ExecuteTask(Context context, params Java.Lang.Void[] @params)
		{
			// The task is built directly rather than by reflection, because its constructor takes
			// the context as well as the current listener.
			Task = new PlayLoginAsyncTask(CurrentListener, context);
			Task.Execute(@params);
		}
	}
}
