/*
 * Draws and measures text for NGraphics on Android. DrawText works only on NGraphics'
 * CanvasCanvas: it reads that object's private "graphics" field by reflection to reach the
 * underlying Android Canvas. It then builds a TextPaint from the Xamarin.Forms font and alignment,
 * colours it from the brush and draws at the frame's top edge. Any other canvas type, or a missing
 * field, draws nothing. MeasureText builds its paint through the same GetFontPaint helper, so
 * measured and drawn text use the same size and typeface.
 */
using System;
using System.Reflection;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Text;
using Android.Text.Style;
using Java.Lang;
using Ralmetra.Mobile.UI;
using NGraphics;
using Optional;
using Typeface = Android.Graphics.Typeface;
using Font = Xamarin.Forms.Font;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Droid.Extensions;
using Xamarin.Essentials;
using Xamarin.Forms.Platform.Android;

namespace Ralmetra.Droid.UI
{
    public class DroidNGraphicsCanvasWrapper : INGraphicsCanvasWrapper
    {
        #region INGraphicsCanvasWrapper

        public void DrawText(
            ICanvas canvas, string text, NGraphics.Rect frame, Font font, SolidBrush brush,
            TextAlignment alignment = TextAlignment.Left)
        {
            // Returning here keeps a null brush out of AddBrushPaint, where the type pattern fails
            // for null and throws.
            if (brush == null)
            {
                return;
            }

            Option<CanvasCanvas> canvasCanvas = (canvas as CanvasCanvas).SomeNotNull();
            canvasCanvas
                .FlatMap(canvasCanvas =>
                {
                    // GetField returns null if the field is absent; the ?. and SomeNotNull then
                    // give None, so nothing is drawn.
                    FieldInfo graphicsField = canvasCanvas.GetType()
                        .GetField("graphics", BindingFlags.NonPublic | BindingFlags.Instance);
                    return (graphicsField?.GetValue(canvasCanvas) as global::Android.Graphics.Canvas).SomeNotNull();
                })
                .MatchSome(graphics =>
                {
                    // The paint's TextAlign is set to the same alignment as the anchor point
                    // chosen below.
                    TextPaint paint = GetFontPaint(font, alignment);
                // Each alignment takes a point on the frame's top edge (left corner, middle or
                // right corner) to match the paint's TextAlign. The baseline sits below that point
                // by the font ascent, so glyphs start at the frame top.
                NGraphics.Point point = alignment switch
                {
                    TextAlignment.Left => frame.TopLeft,
                    TextAlignment.Center => ((frame.TopLeft + frame.TopRight) / 2),
                    _ => frame.TopRight,
                };
                AddBrushPaint(paint, brush);

                    // Ascent is negative, so subtracting it lowers the baseline: with a frame top
                    // at y=10 and an ascent of -12 px, the text is drawn with its baseline at
                    // y=22.
                    graphics.DrawText(text, (float)point.X, (float)point.Y - paint.GetFontMetrics().Ascent, paint);
                });
        }

        public NGraphics.Size MeasureText(string text, Font font)
        {
            TextPaint fontPaint = GetFontPaint(font, TextAlignment.Left);


            float width = fontPaint
                .MeasureText(text);
            Paint.FontMetrics metrics = fontPaint
                .GetFontMetrics();
            // Ascent is negative, so the height covers the full glyph span: an ascent of -12 and a
            // descent of 3 give 15 px, without any extra line spacing.
            float height = metrics.Descent - metrics.Ascent;

            return new NGraphics.Size(
                width,
                height);
        }

        private static void AddBrushPaint(Paint paint, SolidBrush brush)
        {
            paint.SetStyle(Paint.Style.Fill);
            // The parameter is already a SolidBrush, so this pattern fails only for null, which
            // ends in NotSupportedException.
            if (brush is SolidBrush solidBrush)
            {
                paint.SetARGB(solidBrush.Color.A, solidBrush.Color.R, solidBrush.Color.G, solidBrush.Color.B);
            }
            else
            {
                throw new NotSupportedException("Brush " + brush);
            }
        }

        private static TextPaint GetFontPaint(Font font, TextAlignment alignment)
        {
            TextPaint paint = new TextPaint(PaintFlags.AntiAlias);
            // Any other alignment value keeps the paint's default alignment, which is Left.
            switch (alignment)
            {
            case TextAlignment.Left:
                paint.TextAlign = Paint.Align.Left;
                break;
            case TextAlignment.Center:
                paint.TextAlign = Paint.Align.Center;
                break;
            case TextAlignment.Right:
                paint.TextAlign = Paint.Align.Right;
                break;
            }

            Typeface fontType = font.ToTypeface();

            if (font.UseNamedSize)
            {
                // Named sizes are resolved as they would be for a Xamarin.Forms Label.
                paint.TextSize =
                    (float)Xamarin.Forms.Device.GetNamedSize(font.NamedSize, typeof(Xamarin.Forms.Label));
            }
            else
            {
                paint.TextSize = (float)font.FontSize;
            }

            // Both named and explicit sizes are Forms units; ToPixels converts them to device
            // pixels before drawing or measuring.
            paint.TextSize = global::Android.App.Application.Context.ToPixels(paint.TextSize);

            paint.SetTypeface(fontType);
            return paint;
        }
        #endregion
    }
}
