// Stand-in for Mono.Android's Android.Graphics.BitmapFactory (continued): decoding part of a byte array with
// options (InJustDecodeBounds reads only the size).
namespace Android.Graphics
{
	public partial class BitmapFactory
	{
		public static Bitmap DecodeByteArray(byte[] data, int offset, int length, Options opts) =>
			DecodeStream(new System.IO.MemoryStream(data, offset, length), null, opts);
	}
}
