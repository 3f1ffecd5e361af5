// Stand-in for Mono.Android's Android.Graphics.Drawables.LevelListDrawable: drawables for ranges of levels; the
// current one is the first whose range holds the drawable's level (0 here: nothing sets a level).
using System.Collections.Generic;
using System.Linq;

namespace Android.Graphics.Drawables
{
	public class LevelListDrawable : DrawableContainer
	{
		readonly List<(int Low, int High, Drawable Drawable)> _levels = new List<(int, int, Drawable)>();

		public int Level { get; } = 0;

		public void AddLevel(int low, int high, Drawable drawable) => _levels.Add((low, high, drawable));

		/// <summary>The drawable for the current level.</summary>
		public override Drawable Current => _levels.FirstOrDefault(entry => entry.Low <= Level && Level <= entry.High).Drawable;

		protected override int GetIntrinsicWidth() => Current?.IntrinsicWidth ?? -1;
		protected override int GetIntrinsicHeight() => Current?.IntrinsicHeight ?? -1;

		protected override IEnumerable<Drawable> Children => _levels.Select(entry => entry.Drawable);
	}
}
