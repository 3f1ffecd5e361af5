// Stand-in for Xwt.Drawing (Xwt toolkit): colours, fonts and images as plain values; nothing is drawn.
using System;
using System.Globalization;
using System.IO;

namespace Xwt.Drawing
{
    public struct Color
    {
        public Color(double red, double green, double blue) : this(red, green, blue, 1)
        {
        }

        public Color(double red, double green, double blue, double alpha)
        {
            Red = red;
            Green = green;
            Blue = blue;
            Alpha = alpha;
        }

        public double Red { get; set; }
        public double Green { get; set; }
        public double Blue { get; set; }
        public double Alpha { get; set; }

        public Color WithAlpha(double alpha) => new Color(Red, Green, Blue, alpha);

        /// <summary>Reads #RGB, #RRGGBB or #RRGGBBAA (the # is optional).</summary>
        public static bool TryParse(string colorString, out Color color)
        {
            color = default;
            var hex = (colorString ?? string.Empty).TrimStart('#');
            if (hex.Length == 3)
                hex = string.Concat(hex[0], hex[0], hex[1], hex[1], hex[2], hex[2]);
            if ((hex.Length != 6 && hex.Length != 8) || !uint.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var v))
                return false;
            if (hex.Length == 6)
                v = (v << 8) | 0xFF;
            color = new Color((v >> 24) / 255d, ((v >> 16) & 0xFF) / 255d, ((v >> 8) & 0xFF) / 255d, (v & 0xFF) / 255d);
            return true;
        }

        public override string ToString() => $"#{(int)(Red * 255):X2}{(int)(Green * 255):X2}{(int)(Blue * 255):X2}";
    }

    public enum FontStyle { Normal, Oblique, Italic }

    public enum FontWeight { Thin = 100, Ultralight = 200, Light = 300, Normal = 400, Medium = 500, Semibold = 600, Bold = 700, Ultrabold = 800, Heavy = 900 }

    public enum FontStretch { UltraCondensed, ExtraCondensed, Condensed, SemiCondensed, Normal, SemiExpanded, Expanded, ExtraExpanded, UltraExpanded }

    public sealed class Font
    {
        private Font(string family, double size, FontStyle style, FontWeight weight)
        {
            Family = family;
            Size = size;
            Style = style;
            Weight = weight;
        }

        public string Family { get; }
        public double Size { get; }
        public FontStyle Style { get; }
        public FontWeight Weight { get; }
        public FontStretch Stretch { get; } = FontStretch.Normal;

        /// <summary>Parses a Pango-style name: "Family [Bold|Italic...] [size]".</summary>
        public static Font FromName(string name)
        {
            var parts = (name ?? string.Empty).Split(' ', StringSplitOptions.RemoveEmptyEntries);
            double size = 12;
            var weight = FontWeight.Normal;
            var style = FontStyle.Normal;
            int end = parts.Length;
            if (end > 0 && double.TryParse(parts[end - 1], NumberStyles.Float, CultureInfo.InvariantCulture, out var s))
            {
                size = s;
                end--;
            }
            for (; end > 1; end--)
            {
                if (Enum.TryParse(parts[end - 1], true, out FontWeight w))
                    weight = w;
                else if (!Enum.TryParse(parts[end - 1], true, out style))
                    break;
            }
            return new Font(string.Join(" ", parts, 0, end), size, style, weight);
        }

        /// <summary>Registers a font file for FromName; the family is the file name.</summary>
        public static bool RegisterFontFromFile(string fontPath) => File.Exists(fontPath);

        public override string ToString() => $"{Family} {Weight} {Size}";
    }

    public class Image : IDisposable
    {
        private readonly byte[] _data;

        private Image(byte[] data, double width, double height)
        {
            _data = data;
            Width = width;
            Height = height;
        }

        public double Width { get; }
        public double Height { get; }

        public static Image FromStream(Stream stream)
        {
            using var buffer = new MemoryStream();
            stream.CopyTo(buffer);
            return new Image(buffer.ToArray(), 0, 0);
        }

        public Image WithSize(double width, double height) => new Image(_data, width, height);

        public void Dispose()
        {
        }
    }
}
