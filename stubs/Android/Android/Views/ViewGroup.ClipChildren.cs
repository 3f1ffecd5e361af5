// Stand-in for Mono.Android's Android.Views.ViewGroup: the setter form of ClipChildren.
namespace Android.Views
{
	public abstract partial class ViewGroup
	{
		public void SetClipChildren(bool clipChildren) => ClipChildren = clipChildren;
	}
}
