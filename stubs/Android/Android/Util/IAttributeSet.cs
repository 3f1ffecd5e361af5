// Stand-in for Mono.Android's Android.Util.IAttributeSet (minimal, written by droid-ui for the view
// constructors): the XML attributes a view is inflated with.
namespace Android.Util
{
	public partial interface IAttributeSet : Android.Runtime.IJavaObject
	{
		int AttributeCount { get; }
	}
}
