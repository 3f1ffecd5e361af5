// Stands in for NGraphics (cross-platform 2D drawing library): the canvas interface, geometry,
// colour, brush and text alignment that Ralmetra.Mobile.UI and the Android head use.
namespace NGraphics
{
    /// <summary>
    /// A surface to draw on; each platform has its own (the Android head reads the Android canvas
    /// out of its implementation).
    /// </summary>
    public interface ICanvas
    {
    }

    public struct Point
    {
        public Point(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; }
        public double Y { get; }

        public static Point operator +(Point a, Point b) => new Point(a.X + b.X, a.Y + b.Y);

        public static Point operator /(Point a, double d) => new Point(a.X / d, a.Y / d);
    }

    public struct Size
    {
        public Size(double width, double height)
        {
            Width = width;
            Height = height;
        }

        public double Width { get; }
        public double Height { get; }
    }

    public struct Rect
    {
        public Rect(double x, double y, double width, double height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        public double X { get; }
        public double Y { get; }
        public double Width { get; }
        public double Height { get; }

        public Point TopLeft => new Point(X, Y);
        public Point TopRight => new Point(X + Width, Y);
    }

    public struct Color
    {
        public Color(byte r, byte g, byte b, byte a = 255)
        {
            R = r;
            G = g;
            B = b;
            A = a;
        }

        public byte R { get; }
        public byte G { get; }
        public byte B { get; }
        public byte A { get; }
    }

    public class SolidBrush
    {
        public SolidBrush(Color color)
        {
            Color = color;
        }

        public Color Color { get; set; }
    }

    public enum TextAlignment
    {
        Left,
        Center,
        Right
    }
}
