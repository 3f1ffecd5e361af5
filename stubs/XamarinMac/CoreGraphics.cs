// Stand-in for Xamarin.Mac's CoreGraphics and CoreAnimation (macOS): geometry values, colours and
// a layer's border settings as plain values; nothing is drawn.
using System.Runtime.InteropServices;

namespace CoreGraphics
{
    public struct CGPoint
    {
        public static readonly CGPoint Empty = default;

        public CGPoint(double x, double y)
        {
            X = (NFloat)x;
            Y = (NFloat)y;
        }

        public NFloat X { get; set; }
        public NFloat Y { get; set; }
    }

    public struct CGSize
    {
        public CGSize(double width, double height)
        {
            Width = (NFloat)width;
            Height = (NFloat)height;
        }

        public NFloat Width { get; set; }
        public NFloat Height { get; set; }
    }

    public struct CGRect
    {
        public static readonly CGRect Empty = default;

        public CGRect(double x, double y, double width, double height)
            : this(new CGPoint(x, y), new CGSize(width, height))
        {
        }

        public CGRect(CGPoint location, CGSize size)
        {
            Location = location;
            Size = size;
        }

        public CGPoint Location { get; set; }
        public CGSize Size { get; set; }
        public NFloat Width => Size.Width;
        public NFloat Height => Size.Height;
    }

    public class CGColor
    {
        public CGColor(double red, double green, double blue, double alpha)
        {
            Components = new[] { red, green, blue, alpha };
        }

        public double[] Components { get; }
    }
}

namespace CoreAnimation
{
    using CoreGraphics;

    public class CALayer
    {
        public CGColor BorderColor { get; set; }
        public NFloat BorderWidth { get; set; }
        public NFloat CornerRadius { get; set; }
    }
}
