// Stand-in for Mono.Android's Android.OS.IParcelable: a value that a Bundle or an Intent can carry.
namespace Android.OS
{
	public interface IParcelable : Android.Runtime.IJavaObject
	{
	}
}
