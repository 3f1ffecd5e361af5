// Stand-in for Mono.Android's Android.Graphics.Drawables.LevelListDrawable: drawables for ranges of levels; the
// current one is the first whose range holds the drawable's level (0 here: nothing sets a level).
using System.Collections.Generic;
using System.Linq;

namespace Android.Graphics.Drawables
{
	public class LevelListDrawable : Drawable
	{
		readonly List<(int Low, int High, Drawable Drawable)> _levels = new List<(int, int, Drawable)>();

		public int Level { get; } = 0;

		public void AddLevel(int low, int high, Drawable drawable) => _levels.Add((low, high, drawable));

		/// <summary>The drawable for the current level.</summary>
		public Drawable Current => _levels.FirstOrDefault(entry => entry.Low <= Level && Level <= entry.High).Drawable;

		protected override int GetIntrinsicWidth() => Current?.IntrinsicWidth ?? -1;
		protected override int GetIntrinsicHeight() => Current?.IntrinsicHeight ?? -1;

		public override void Draw(Canvas canvas) => Current?.Draw(canvas);

		public override void SetAlpha(int alpha)
		{
			Alpha = alpha;
			foreach (var entry in _levels)
				entry.Drawable?.SetAlpha(alpha);
		}

		public override void SetColorFilter(ColorFilter colorFilter)
		{
			foreach (var entry in _levels)
				entry.Drawable?.SetColorFilter(colorFilter);
		}

		public override int Opacity => Current?.Opacity ?? (int)Format.Transparent;
	}
}
