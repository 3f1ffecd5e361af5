// Stand-in for Mono.Android's Android.Graphics.BitmapShader: fills with a bitmap.
namespace Android.Graphics
{
	public partial class BitmapShader : Shader
	{
		public BitmapShader(Bitmap bitmap, TileMode tileX, TileMode tileY)
		{
			Bitmap = bitmap;
			TileX = tileX;
			TileY = tileY;
		}

		public Bitmap Bitmap { get; }
		public TileMode TileX { get; }
		public TileMode TileY { get; }
	}
}
