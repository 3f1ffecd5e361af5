// Stand-in for Mono.Android's Android.Graphics.Drawables.RippleDrawable: a content layer with the
// touch ripple's colour and mask (the ripple is not drawn here).
using Android.Content.Res;

namespace Android.Graphics.Drawables
{
	public partial class RippleDrawable : LayerDrawable
	{
		public RippleDrawable(ColorStateList color, Drawable content, Drawable mask)
			: base(content != null ? new[] { content } : new Drawable[0])
		{
			Color = color;
			Mask = mask;
		}

		public ColorStateList Color { get; private set; }
		public Drawable Mask { get; }

		public void SetColor(ColorStateList color) => Color = color;
	}
}
