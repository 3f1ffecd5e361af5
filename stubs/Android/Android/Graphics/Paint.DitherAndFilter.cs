// Stand-in for Mono.Android's Android.Graphics.Paint (the older app's members): the dither and
// bitmap-filter flags.
namespace Android.Graphics
{
	public partial class Paint
	{
		public bool Dither
		{
			get => (Flags & PaintFlags.Dither) != 0;
			set => Flags = value ? Flags | PaintFlags.Dither : Flags & ~PaintFlags.Dither;
		}

		public bool FilterBitmap
		{
			get => (Flags & PaintFlags.FilterBitmap) != 0;
			set => Flags = value ? Flags | PaintFlags.FilterBitmap : Flags & ~PaintFlags.FilterBitmap;
		}
	}
}
