// Stand-in for Mono.Android's Android.Graphics.Drawables.Drawable (the older app's members): the minimum
// size is the intrinsic size where the drawable has one, else 0, as Android's Drawable answers; an
// invalidation is counted (nothing is drawn).
namespace Android.Graphics.Drawables
{
	public abstract partial class Drawable
	{
		public virtual int MinimumWidth => IntrinsicWidth > 0 ? IntrinsicWidth : 0;

		public virtual int MinimumHeight => IntrinsicHeight > 0 ? IntrinsicHeight : 0;

		public int InvalidateCount { get; private set; }

		public void InvalidateSelf() => InvalidateCount++;

		/// <summary>The drawable with a state of its own; a stand-in drawable shares none, so it is itself.</summary>
		public virtual Drawable Mutate() => this;
	}
}
