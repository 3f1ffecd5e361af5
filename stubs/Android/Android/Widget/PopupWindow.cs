// Stand-in for Mono.Android's Android.Widget.PopupWindow: a content view shown above a window; it
// keeps its size, input mode and whether (and where) it shows.
using System;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Views;

namespace Android.Widget
{
	public partial class PopupWindow : Java.Lang.Object
	{
		public PopupWindow(Context context) { Context = context; }
		public PopupWindow(View contentView, int width, int height) : this(contentView?.Context)
		{
			ContentView = contentView;
			Width = width;
			Height = height;
		}
		protected PopupWindow(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

		public Context Context { get; }
		public View ContentView { get; set; }
		public int Width { get; set; }
		public int Height { get; set; }
		public SoftInput SoftInputMode { get; set; }
		public InputMethod InputMethodMode { get; set; }
		public bool Focusable { get; set; }
		public bool Touchable { get; set; } = true;
		public bool OutsideTouchable { get; set; }
		public Drawable Background { get; private set; }
		public bool IsShowing { get; private set; }

		/// <summary>The view it shows over and where (the gravity and offsets it was shown with).</summary>
		public View Anchor { get; private set; }
		public GravityFlags ShownGravity { get; private set; }
		public int ShownX { get; private set; }
		public int ShownY { get; private set; }

		public event EventHandler DismissEvent;

		public void SetBackgroundDrawable(Drawable background) => Background = background;

		public virtual void ShowAtLocation(View parent, GravityFlags gravity, int x, int y)
		{
			if (IsShowing || ContentView == null)
				return;
			Anchor = parent;
			ShownGravity = gravity;
			ShownX = x;
			ShownY = y;
			IsShowing = true;
			ContentView.DispatchAttachedToWindow();
			ContentView.Layout(x, y, x + Math.Max(0, Width), y + Math.Max(0, Height));
		}

		public void ShowAsDropDown(View anchor) => ShowAtLocation(anchor, GravityFlags.NoGravity, anchor.Left, anchor.Bottom);

		public virtual void Dismiss()
		{
			if (!IsShowing)
				return;
			IsShowing = false;
			ContentView?.DispatchDetachedFromWindow();
			DismissEvent?.Invoke(this, EventArgs.Empty);
		}
	}
}
