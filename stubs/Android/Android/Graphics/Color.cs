// Stand-in for Mono.Android's Android.Graphics.Color: a packed ARGB colour.
using System;
using System.Globalization;

namespace Android.Graphics
{
	public partial struct Color : IEquatable<Color>
	{
		readonly int _argb;

		public Color(int argb) { _argb = argb; }
		public Color(byte r, byte g, byte b) : this(r, g, b, (byte)255) { }
		public Color(byte r, byte g, byte b, byte a) { _argb = (a << 24) | (r << 16) | (g << 8) | b; }
		public Color(int r, int g, int b) : this((byte)r, (byte)g, (byte)b) { }
		public Color(int r, int g, int b, int a) : this((byte)r, (byte)g, (byte)b, (byte)a) { }

		public byte A => (byte)((_argb >> 24) & 0xFF);
		public byte R => (byte)((_argb >> 16) & 0xFF);
		public byte G => (byte)((_argb >> 8) & 0xFF);
		public byte B => (byte)(_argb & 0xFF);

		public int ToArgb() => _argb;

		public static Color Black => new Color(unchecked((int)0xFF000000));
		public static Color White => new Color(unchecked((int)0xFFFFFFFF));
		public static Color Transparent => new Color(0);
		public static Color Red => new Color(unchecked((int)0xFFFF0000));
		public static Color Green => new Color(unchecked((int)0xFF00FF00));
		public static Color Blue => new Color(unchecked((int)0xFF0000FF));
		public static Color Gray => new Color(unchecked((int)0xFF888888));
		public static Color LightGray => new Color(unchecked((int)0xFFCCCCCC));
		public static Color DarkGray => new Color(unchecked((int)0xFF444444));

		public static Color Argb(int alpha, int red, int green, int blue) => new Color(red, green, blue, alpha);
		public static Color Rgb(int red, int green, int blue) => new Color(red, green, blue);

		public static int GetAlphaComponent(int color) => (color >> 24) & 0xFF;
		public static int GetRedComponent(int color) => (color >> 16) & 0xFF;
		public static int GetGreenComponent(int color) => (color >> 8) & 0xFF;
		public static int GetBlueComponent(int color) => color & 0xFF;

		/// <summary>Parses #RRGGBB or #AARRGGBB (or a few colour names), as Android's.</summary>
		public static Color ParseColor(string colorString)
		{
			if (string.IsNullOrEmpty(colorString))
				throw new ArgumentException("Unknown color");
			if (colorString[0] == '#')
			{
				var hex = colorString.Substring(1);
				if (hex.Length != 6 && hex.Length != 8)
					throw new ArgumentException("Unknown color");
				var value = long.Parse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
				if (hex.Length == 6)
					value |= 0xFF000000;
				return new Color(unchecked((int)value));
			}
			switch (colorString.ToLowerInvariant())
			{
				case "black": return Black;
				case "white": return White;
				case "red": return Red;
				case "green": return Green;
				case "blue": return Blue;
				case "gray": case "grey": return Gray;
				case "lightgray": case "lightgrey": return LightGray;
				case "darkgray": case "darkgrey": return DarkGray;
				case "transparent": return Transparent;
			}
			throw new ArgumentException("Unknown color");
		}

		public static implicit operator int(Color color) => color._argb;

		public bool Equals(Color other) => _argb == other._argb;
		public override bool Equals(object obj) => obj is Color other && Equals(other);
		public override int GetHashCode() => _argb;
		public static bool operator ==(Color a, Color b) => a._argb == b._argb;
		public static bool operator !=(Color a, Color b) => a._argb != b._argb;
		public override string ToString() => $"Color [A={A}, R={R}, G={G}, B={B}]";
	}
}
