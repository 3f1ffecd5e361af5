// Stand-in for Mono.Android's Android.Graphics.Matrix (the older app's members): a scale about a pivot
// point, which stays where it is.
namespace Android.Graphics
{
	public partial class Matrix
	{
		public void SetScale(float sx, float sy, float px, float py)
		{
			ScaleX = sx;
			ScaleY = sy;
			TranslateX = px - sx * px;
			TranslateY = py - sy * py;
		}
	}
}
