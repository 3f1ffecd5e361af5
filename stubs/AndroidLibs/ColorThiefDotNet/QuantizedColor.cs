// Stand-in for ColorThiefDotNet's QuantizedColor: a palette colour, how many sampled pixels it stands
// for, and whether it is dark (YIQ luma below 128).
namespace ColorThiefDotNet
{
	public class QuantizedColor
	{
		public QuantizedColor(Color color, int population)
		{
			Color = color;
			Population = population;
			IsDark = (color.R * 299 + color.G * 587 + color.B * 114) / 1000 < 128;
		}

		public Color Color { get; }
		public int Population { get; }
		public bool IsDark { get; }
	}
}
