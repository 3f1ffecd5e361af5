// Stand-in for Mono.Android's Android.Graphics.Drawables.DrawableContainer: the base of the list drawables
// (LevelListDrawable, StateListDrawable) that draw the one child that is current; alpha and colour filter go to
// every child.
using System.Collections.Generic;

namespace Android.Graphics.Drawables
{
	public abstract class DrawableContainer : Drawable
	{
		/// <summary>The child drawn now.</summary>
		public abstract Drawable Current { get; }

		protected abstract IEnumerable<Drawable> Children { get; }

		public override void Draw(Canvas canvas) => Current?.Draw(canvas);

		public override void SetAlpha(int alpha)
		{
			Alpha = alpha;
			foreach (var child in Children)
				child?.SetAlpha(alpha);
		}

		public override void SetColorFilter(ColorFilter colorFilter)
		{
			foreach (var child in Children)
				child?.SetColorFilter(colorFilter);
		}

		public override int Opacity => Current?.Opacity ?? (int)Format.Transparent;
	}
}
