/*
 * Integer width and height with value equality; IsEmpty is true only when both are zero.
 */
namespace Ralmetra.Core.Utils
{
	public struct Size
	{
		public int Width { get; set; }
		public int Height { get; set; }

		public bool IsEmpty
		{
     get
			{
				return Width == 0 && Height == 0;
			}
		}

		public Size(int w, int h) : this()
		{
			this.Width = w;
			this.Height = h;
		}

		public override bool Equals(object obj)
		{
   if (obj == null)
				return false;
			if (!(obj is Size))
				return false;
			var size = (Size)obj;
			return size.Width == Width && size.Height == Height;
		}

		public override int GetHashCode()
		{
			// Packs the low 16 bits of each; Width 3, Height 4 give 0x00030004.
			return ((Width & 0xffff) << 16) + ((Height & 0xffff));
		}
	}
}
