// Stand-in for Mono.Android's Android.Text.Html (the older app's members): the image getter an <img> tag's source
// is handed to (the text here keeps no images, so none is asked for).
namespace Android.Text
{
	public partial class Html
	{
		public interface IImageGetter : Android.Runtime.IJavaObject
		{
			Android.Graphics.Drawables.Drawable GetDrawable(string source);
		}
	}
}
