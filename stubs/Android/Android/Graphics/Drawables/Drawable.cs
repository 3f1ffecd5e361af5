// Stand-in for Mono.Android's Android.Graphics.Drawables.Drawable: keeps its bounds, alpha, colour
// filter and state; drawing is the subclass's (and draws nothing here).
using Android.Graphics;

namespace Android.Graphics.Drawables
{
	public abstract partial class Drawable : Java.Lang.Object
	{
		Rect _bounds = new Rect();

		protected Drawable() { }
		protected Drawable(System.IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }

		public Rect Bounds
		{
			get => _bounds;
			set => SetBounds(value.Left, value.Top, value.Right, value.Bottom);
		}

		public virtual int IntrinsicWidth => GetIntrinsicWidth();
		public virtual int IntrinsicHeight => GetIntrinsicHeight();
		protected virtual int GetIntrinsicWidth() => -1;
		protected virtual int GetIntrinsicHeight() => -1;

		public virtual int Alpha { get; protected set; } = 255;
		public ColorFilter ColorFilter { get; private set; }
		public int[] State { get; private set; } = new int[0];

		public void SetBounds(int left, int top, int right, int bottom)
		{
			if (_bounds.Left == left && _bounds.Top == top && _bounds.Right == right && _bounds.Bottom == bottom)
				return;
			_bounds = new Rect(left, top, right, bottom);
			OnBoundsChange(_bounds);
		}

		public void SetBounds(Rect bounds) => SetBounds(bounds.Left, bounds.Top, bounds.Right, bounds.Bottom);

		protected virtual void OnBoundsChange(Rect bounds) { }

		public abstract void Draw(Canvas canvas);

		public abstract void SetAlpha(int alpha);

		public abstract void SetColorFilter(ColorFilter colorFilter);

		public void SetColorFilter(Color color, PorterDuff.Mode mode) => SetColorFilter(new PorterDuffColorFilter(color, mode));

		public void ClearColorFilter() => SetColorFilter(null);

		public abstract int Opacity { get; }

		public virtual bool SetState(int[] stateSet)
		{
			State = stateSet ?? new int[0];
			return OnStateChange(State);
		}

		protected virtual bool OnStateChange(int[] state) => false;

		/// <summary>Keeps the filter for the subclasses that take it through the base.</summary>
		protected void KeepColorFilter(ColorFilter colorFilter) => ColorFilter = colorFilter;
	}
}
