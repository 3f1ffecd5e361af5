namespace Ralmetra.Mobile.Common.Data
{
    /// <summary>
    /// Space the system UI takes at each screen edge, in device-independent units.
    /// </summary>
    public struct EdgeInsets
    {
        public EdgeInsets(double top, double left, double bottom, double right)
        {
            Top = top;
            Left = left;
            Bottom = bottom;
            Right = right;
        }

        public double Top { get; }

        public double Left { get; }

        public double Bottom { get; }

        public double Right { get; }
    }
}
