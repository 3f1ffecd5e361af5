/*
 * Declares text drawing and measuring on an NGraphics canvas, with a Xamarin.Forms font.
 */
using NGraphics;
using Font = Xamarin.Forms.Font;

namespace Ralmetra.Mobile.UI
{
    public interface INGraphicsCanvasWrapper
    {
        void DrawText(ICanvas canvas, string text, Rect frame, Font font, SolidBrush brush, TextAlignment alignment = TextAlignment.Left);

        Size MeasureText(string text, Font font);
    }
}
