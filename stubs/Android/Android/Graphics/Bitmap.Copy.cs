// Part of the Mono.Android stand-in for Android.Graphics.Bitmap: Copy, a new bitmap with the same pixels.
namespace Android.Graphics
{
	public sealed partial class Bitmap
	{
		public Bitmap Copy(Config config, bool isMutable)
		{
			var copy = CreateBitmap(this);
			var result = config == BitmapConfig ? copy : new Bitmap(Width, Height, config, copy._pixels) { Density = Density };
			result.IsMutable = isMutable;
			return result;
		}
	}
}
