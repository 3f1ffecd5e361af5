// Stand-in for Mono.Android's Android.Widget.ImageView: keeps its image (bitmap, drawable or
// resource id), scale type, colour filter and alpha.
using System;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
	public partial class ImageView : View
	{
		public ImageView(Context context) : base(context) { }
		public ImageView(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public ImageView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
		public ImageView(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes) { }
		protected ImageView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

		public Drawable Drawable { get; private set; }

		/// <summary>The drawable resource last set (0 when the image came from elsewhere).</summary>
		public int ImageResource { get; private set; }

		public virtual void SetImageDrawable(Drawable drawable)
		{
			Drawable = drawable;
			ImageResource = 0;
			Drawable?.SetColorFilter(ColorFilter);
			Invalidate();
		}

		public virtual void SetImageBitmap(Bitmap bm) => SetImageDrawable(bm == null ? null : new BitmapDrawable(bm));

		public virtual void SetImageResource(int resId)
		{
			Drawable = null;
			ImageResource = resId;
			Invalidate();
		}

		ScaleType _scaleType = ScaleType.FitCenter;

		public void SetScaleType(ScaleType scaleType) => _scaleType = scaleType ?? throw new ArgumentNullException(nameof(scaleType));

		public ScaleType GetScaleType() => _scaleType;

		public bool AdjustViewBounds { get; set; }
		public int ImageAlpha { get; set; } = 255;

		public ColorFilter ColorFilter { get; private set; }

		public void SetColorFilter(ColorFilter cf)
		{
			ColorFilter = cf;
			Drawable?.SetColorFilter(cf);
			Invalidate();
		}

		public void SetColorFilter(Color color, PorterDuff.Mode mode) => SetColorFilter(new PorterDuffColorFilter(color, mode));

		public void SetColorFilter(Color color) => SetColorFilter(color, PorterDuff.Mode.SrcAtop);

		public void ClearColorFilter() => SetColorFilter((ColorFilter)null);

		public Android.Content.Res.ColorStateList ImageTintList { get; set; }

		public sealed class ScaleType : Java.Lang.Object
		{
			ScaleType(string name) { Name = name; }

			public string Name { get; }

			public static ScaleType Matrix { get; } = new ScaleType("MATRIX");
			public static ScaleType FitXy { get; } = new ScaleType("FIT_XY");
			public static ScaleType FitStart { get; } = new ScaleType("FIT_START");
			public static ScaleType FitCenter { get; } = new ScaleType("FIT_CENTER");
			public static ScaleType FitEnd { get; } = new ScaleType("FIT_END");
			public static ScaleType Center { get; } = new ScaleType("CENTER");
			public static ScaleType CenterCrop { get; } = new ScaleType("CENTER_CROP");
			public static ScaleType CenterInside { get; } = new ScaleType("CENTER_INSIDE");

			public override string ToString() => Name;
		}
	}
}
