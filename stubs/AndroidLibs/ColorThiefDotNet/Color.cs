// Stand-in for ColorThiefDotNet's Color: an ARGB colour.
namespace ColorThiefDotNet
{
	public struct Color
	{
		public byte A;
		public byte R;
		public byte G;
		public byte B;

		public string ToHexAlphaString() => $"#{A:X2}{R:X2}{G:X2}{B:X2}";
	}
}
