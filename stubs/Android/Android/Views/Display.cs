// Stand-in for Mono.Android's Android.Views.Display: a screen's size, density and rotation, taken
// from the display metrics it is made with (the system bars take decorationHeight of the real height).
using Android.Graphics;
using Android.Util;

namespace Android.Views
{
	public partial class Display : Java.Lang.Object
	{
		readonly DisplayMetrics _metrics;
		readonly int _decorationHeight;

		public Display(DisplayMetrics metrics, int decorationHeight)
		{
			_metrics = metrics;
			_decorationHeight = decorationHeight;
		}

		public SurfaceOrientation Rotation { get; set; }
		public int Width => _metrics.WidthPixels;
		public int Height => _metrics.HeightPixels - _decorationHeight;

		public void GetSize(Point outSize)
		{
			outSize.X = Width;
			outSize.Y = Height;
		}

		public void GetRealSize(Point outSize)
		{
			outSize.X = _metrics.WidthPixels;
			outSize.Y = _metrics.HeightPixels;
		}

		public void GetMetrics(DisplayMetrics outMetrics)
		{
			outMetrics.WidthPixels = _metrics.WidthPixels;
			outMetrics.HeightPixels = Height;
			outMetrics.Density = _metrics.Density;
			outMetrics.ScaledDensity = _metrics.ScaledDensity;
			outMetrics.DensityDpi = _metrics.DensityDpi;
			outMetrics.Xdpi = _metrics.Xdpi;
			outMetrics.Ydpi = _metrics.Ydpi;
		}

		public void GetRealMetrics(DisplayMetrics outMetrics)
		{
			GetMetrics(outMetrics);
			outMetrics.HeightPixels = _metrics.HeightPixels;
		}
	}
}
