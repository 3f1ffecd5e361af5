// Stand-in for Mono.Android's Java.Lang.IRunnable: a piece of work to run.
namespace Java.Lang
{
	public partial interface IRunnable : Android.Runtime.IJavaObject
	{
		void Run();
	}
}
