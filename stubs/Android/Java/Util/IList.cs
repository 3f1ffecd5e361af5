// Stand-in for Mono.Android's Java.Util.IList (the Android head names it in an alias only, so no members).
namespace Java.Util
{
	public partial interface IList : Android.Runtime.IJavaObject
	{
	}
}
