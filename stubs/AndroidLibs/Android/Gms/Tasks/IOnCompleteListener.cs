// Stand-in for Xamarin.GooglePlayServices.Tasks' Android.Gms.Tasks.IOnCompleteListener.
namespace Android.Gms.Tasks
{
	public interface IOnCompleteListener : Android.Runtime.IJavaObject
	{
		void OnComplete(Task task);
	}
}
