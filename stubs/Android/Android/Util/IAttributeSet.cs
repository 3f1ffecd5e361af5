// Stand-in for Mono.Android's Android.Util.IAttributeSet: the attributes a layout gave a view
// (here views are made in code, so a set, when there is one, lists what the caller put in it).
namespace Android.Util
{
	public partial interface IAttributeSet : Android.Runtime.IJavaObject
	{
		int AttributeCount { get; }
		string GetAttributeName(int index);
		string GetAttributeValue(int index);
	}
}
