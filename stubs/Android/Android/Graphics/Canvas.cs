// Stand-in for Mono.Android's Android.Graphics.Canvas: nothing is drawn here (no screen); the canvas
// keeps its target bitmap, its save stack and translation, and counts the draw calls made on it.
using System.Collections.Generic;

namespace Android.Graphics
{
	public partial class Canvas : Java.Lang.Object
	{
		readonly Stack<(float dx, float dy)> _saved = new Stack<(float dx, float dy)>();

		public Canvas() { }
		public Canvas(Bitmap bitmap) { Bitmap = bitmap; }

		public Bitmap Bitmap { get; private set; }
		public int Width => Bitmap?.Width ?? 0;
		public int Height => Bitmap?.Height ?? 0;
		public float TranslateX { get; private set; }
		public float TranslateY { get; private set; }
		public int SaveCount => _saved.Count + 1;

		/// <summary>How many draw calls were made on this canvas.</summary>
		public int DrawCallCount { get; private set; }

		public Rect ClipBounds => new Rect((int)-TranslateX, (int)-TranslateY, Width - (int)TranslateX, Height - (int)TranslateY);

		public void SetBitmap(Bitmap bitmap) => Bitmap = bitmap;

		public int Save()
		{
			_saved.Push((TranslateX, TranslateY));
			return _saved.Count;
		}

		public void Restore()
		{
			if (_saved.Count == 0)
				throw new System.InvalidOperationException("Underflow in restore - more restores than saves");
			(TranslateX, TranslateY) = _saved.Pop();
		}

		public void Translate(float dx, float dy)
		{
			TranslateX += dx;
			TranslateY += dy;
		}

		public void DrawColor(Color color) => DrawCallCount++;
		public void DrawColor(Color color, PorterDuff.Mode mode) => DrawCallCount++;
		public void DrawRect(Rect r, Paint paint) => DrawCallCount++;
		public void DrawRect(RectF rect, Paint paint) => DrawCallCount++;
		public void DrawRect(float left, float top, float right, float bottom, Paint paint) => DrawCallCount++;
		public void DrawRoundRect(RectF rect, float rx, float ry, Paint paint) => DrawCallCount++;
		public void DrawArc(RectF oval, float startAngle, float sweepAngle, bool useCenter, Paint paint) => DrawCallCount++;
		public void DrawText(string text, float x, float y, Paint paint) => DrawCallCount++;
		public void DrawBitmap(Bitmap bitmap, float left, float top, Paint paint) => DrawCallCount++;
		public void DrawBitmap(Bitmap bitmap, Rect src, Rect dst, Paint paint) => DrawCallCount++;
		public void DrawBitmap(Bitmap bitmap, Rect src, RectF dst, Paint paint) => DrawCallCount++;
		public void DrawBitmap(Bitmap bitmap, Matrix matrix, Paint paint) => DrawCallCount++;
	}
}
