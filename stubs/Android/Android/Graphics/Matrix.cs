// Stand-in for Mono.Android's Android.Graphics.Matrix: a scale-and-translate transform.
namespace Android.Graphics
{
	public partial class Matrix : Java.Lang.Object
	{
		public float ScaleX { get; private set; } = 1f;
		public float ScaleY { get; private set; } = 1f;
		public float TranslateX { get; private set; }
		public float TranslateY { get; private set; }

		/// <summary>Sets the transform that maps src onto dst (only Fill stretches; the others keep the aspect ratio).</summary>
		public bool SetRectToRect(RectF src, RectF dst, ScaleToFit stf)
		{
			if (src.Width() <= 0 || src.Height() <= 0)
			{
				ScaleX = ScaleY = 1f;
				TranslateX = TranslateY = 0f;
				return false;
			}
			var sx = dst.Width() / src.Width();
			var sy = dst.Height() / src.Height();
			if (stf != ScaleToFit.Fill)
				sx = sy = System.Math.Min(sx, sy);
			ScaleX = sx;
			ScaleY = sy;
			TranslateX = dst.Left - src.Left * sx;
			TranslateY = dst.Top - src.Top * sy;
			if (stf == ScaleToFit.Center)
			{
				TranslateX += (dst.Width() - src.Width() * sx) / 2;
				TranslateY += (dst.Height() - src.Height() * sy) / 2;
			}
			else if (stf == ScaleToFit.End)
			{
				TranslateX += dst.Width() - src.Width() * sx;
				TranslateY += dst.Height() - src.Height() * sy;
			}
			return true;
		}

		public enum ScaleToFit
		{
			Fill = 0,
			Start = 1,
			Center = 2,
			End = 3,
		}
	}
}
