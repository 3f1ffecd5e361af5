// Stand-in for Mono.Android's Android.Content.Context (the older app's members): the styled attributes of
// an attribute set with no default style.
namespace Android.Content
{
	public abstract partial class Context
	{
		public Android.Content.Res.TypedArray ObtainStyledAttributes(Android.Util.IAttributeSet set, int[] attrs) => ObtainStyledAttributes(set, attrs, 0, 0);
	}
}
