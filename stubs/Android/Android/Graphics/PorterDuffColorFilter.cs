// Stand-in for Mono.Android's Android.Graphics.PorterDuffColorFilter: a colour and a blend mode.
namespace Android.Graphics
{
	public partial class PorterDuffColorFilter : ColorFilter
	{
		public PorterDuffColorFilter(Color color, PorterDuff.Mode mode)
		{
			Color = color;
			Mode = mode;
		}

		public Color Color { get; }
		public PorterDuff.Mode Mode { get; }
	}
}
