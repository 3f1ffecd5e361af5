/*
 * Draws a thin line as an inner HBox filled with ForegroundColor, inside an outer box whose
 * requested size is the line size plus the padding around it. Each property setter stores its
 * value and pushes it to the widgets at once.
 */
using Xwt;
using Xwt.Drawing;

namespace Ralmetra.Kindle.Common.Widgets
{
    public class Separator : HBox
    {
        private readonly HBox _foreground;

        private Color _foregroundColor;

        private WidgetSpacing _padding;

        private int _height;

        private int _width;

        /// <summary>
        /// Each Update method runs with default values, so the line starts at 0 by 0 with no
        /// padding.
        /// </summary>
        public Separator()
        {
            _foreground = new HBox();
            
            UpdateForegroundColor();
            UpdatePadding();
            UpdateHeight();
            UpdateWidth();
            
            PackStart(_foreground);
        }

        public Color ForegroundColor
        {
            get { return _foregroundColor; }
            set
            {
                _foregroundColor = value;
                UpdateForegroundColor();
            }
        }

        /// <summary>
        /// Setting padding changes only the inner margin; the outer size is recomputed only by the
        /// Height and Width setters, so set Padding before them.
        /// </summary>
        public WidgetSpacing Padding
        {
            get { return _padding; }
            set
            {
                _padding = value;
                UpdatePadding();
            }
        }

        public int Height
        {
            get { return _height; }
            set
            {
                _height = value;
                UpdateHeight();
            }
        }

        public int Width
        {
            get { return _width; }
            set
            {
                _width = value;
                UpdateWidth();
            }
        }

        private void UpdateForegroundColor()
        {
            _foreground.BackgroundColor = ForegroundColor;
        }

        private void UpdatePadding()
        {
            _foreground.Margin = Padding;
        }

        /// <summary>
        /// For example, a Height of 1 with 8 above and below gives an outer request of 1 + 16 = 17.
        /// </summary>
        private void UpdateHeight()
        {
            _foreground.HeightRequest = Height;
            HeightRequest = Height + Padding.VerticalSpacing;
        }

        private void UpdateWidth()
        {
            _foreground.WidthRequest = Width;
            WidthRequest = Width + Padding.HorizontalSpacing;
        }
    }
}
