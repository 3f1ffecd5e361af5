// Stand-in for Mono.Android's Android.Graphics.ColorFilter: the base of colour filters.
namespace Android.Graphics
{
	public partial class ColorFilter : Java.Lang.Object
	{
	}
}
