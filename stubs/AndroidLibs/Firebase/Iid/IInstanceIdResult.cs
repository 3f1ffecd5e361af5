// Stand-in for Xamarin.Firebase.Iid's Firebase.Iid.IInstanceIdResult.
namespace Firebase.Iid
{
	public interface IInstanceIdResult : Android.Runtime.IJavaObject
	{
		string Id { get; }
		string Token { get; }
	}
}
