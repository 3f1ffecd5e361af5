// Stand-in for Mono.Android's Android.Graphics.Bitmap (minimal, written by droid-os for 058's
// notification icon until droid-ui's fuller one comes in): a picture's size.
namespace Android.Graphics
{
	public partial class Bitmap : Java.Lang.Object
	{
		public int Width { get; protected set; }
		public int Height { get; protected set; }
	}
}
