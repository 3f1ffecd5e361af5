// Stand-in for Xamarin.GooglePlayServices.Tasks' Android.Gms.Tasks.Task: a task already done, with its
// result or the exception it failed with; a listener added is told at once.
namespace Android.Gms.Tasks
{
	public partial class Task : Java.Lang.Object
	{
		Task(Java.Lang.Object result, System.Exception exception)
		{
			Result = result;
			Exception = exception;
		}

		internal static Task FromResult(Java.Lang.Object result) => new Task(result, null);

		internal static Task FromException(System.Exception exception) => new Task(null, exception);

		public bool IsComplete => true;
		public bool IsSuccessful => Exception == null;
		public Java.Lang.Object Result { get; }
		public System.Exception Exception { get; }

		public Task AddOnCompleteListener(IOnCompleteListener listener)
		{
			listener.OnComplete(this);
			return this;
		}
	}
}
