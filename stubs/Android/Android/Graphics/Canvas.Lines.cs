// Stand-in for Mono.Android's Android.Graphics.Canvas (the older app's members): a line (counted as drawn; nothing
// is painted).
namespace Android.Graphics
{
	public partial class Canvas
	{
		public void DrawLine(float startX, float startY, float stopX, float stopY, Paint paint) => DrawCallCount++;
	}
}
