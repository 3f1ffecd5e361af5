// Stand-in for Mono.Android's Android.Graphics.Drawables.Shapes.Shape: the base of drawable shapes
// (the Android head imports the namespace; no shape is made there).
namespace Android.Graphics.Drawables.Shapes
{
	public abstract partial class Shape : Java.Lang.Object
	{
		public float Width { get; private set; }
		public float Height { get; private set; }

		public void Resize(float width, float height)
		{
			Width = width;
			Height = height;
		}
	}
}
