// Stand-in for NGraphics.Android's CanvasCanvas: the NGraphics canvas over an Android canvas, which it keeps
// in its private field "graphics" (the head reads it from there to draw text).
namespace NGraphics
{
	public class CanvasCanvas : ICanvas
	{
		readonly Android.Graphics.Canvas graphics;

		public CanvasCanvas(Android.Graphics.Canvas canvas)
		{
			graphics = canvas;
		}
	}
}
