// Stand-in for Mono.Android's Android.Graphics.Shader: a paint's fill source and its transform.
namespace Android.Graphics
{
	public partial class Shader : Java.Lang.Object
	{
		public Matrix LocalMatrix { get; private set; }

		public void SetLocalMatrix(Matrix localM) => LocalMatrix = localM;

		public enum TileMode
		{
			Clamp = 0,
			Repeat = 1,
			Mirror = 2,
		}
	}
}
