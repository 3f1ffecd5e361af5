/*
 * Renders a line of sample text in a given TTF font into a PNG file. GeneratePreviewImage checks
 * its arguments and loads the typeface from the app's assets, after stripping the platform's
 * assets URL prefix, or else from a file path. It draws the text in black on a bitmap sized to the
 * measured text and writes that bitmap out. It returns false when the font cannot be loaded or
 * when drawing or saving fails, and it disposes any typeface it loaded.
 */
using System;
using System.IO;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Text;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Mobile.Common;
using Ralmetra.Mobile.IoC;
using Ralmetra.Viewer.Font.TTF;
using Optional;
using Optional.Unsafe;

namespace Ralmetra.Droid.Viewer.Font.TTF
{
    public class DroidTtfPreviewImageGenerator : ITtfPreviewImageGenerator
    {
        /// <summary>
        /// Added before truncating to int, which rounds to the nearest pixel: 99.6 px becomes 100
        /// and 99.4 px becomes 99.
        /// </summary>
        private const float TextSizeHandicap = 0.5f;
        private readonly string _assetsPrefix;

        public DroidTtfPreviewImageGenerator(IContainer container)
        {
            if (container == null)
            {
                throw new ArgumentNullException(nameof(container));
            }

            IPlatformInfo platformInfo = container.Resolve<IPlatformInfo>();
            // Read once here; LoadTypeface compares every path against this prefix.
            this._assetsPrefix = platformInfo.BundleAssetsUrlPrefix;
        }

        private static Context AppContext => Application.Context;

        private static TextPaint CreateTextPaint(Typeface typeface, double fontSize)
        {
            TextPaint textPaint = new TextPaint
            {
                TextSize = AppContext.DpToPixels(fontSize),
                AntiAlias = true,
                TextAlign = Paint.Align.Left,
                Color = Color.Black
            };
            _ = textPaint.SetTypeface(typeface);
            return textPaint;
        }

        public bool GeneratePreviewImage(string inputTtf, string outputImagePath, string text, double fontSize)
        {
            this.LogDebug($"GeneratePreviewImage ttfInputFilePath={inputTtf} " +
                          $"imageOutputFilePath={outputImagePath} text={text} fontSize={fontSize}");

            if (inputTtf == null)
            {
                throw new ArgumentNullException(nameof(inputTtf));
            }

            if (outputImagePath == null)
            {
                throw new ArgumentNullException(nameof(outputImagePath));
            }

            if (text == null)
            {
                throw new ArgumentNullException(nameof(text));
            }

            // Zero is rejected along with negative sizes.
            if (fontSize <= 0)
            {
                throw new ArgumentOutOfRangeException("fontSize must have positive value");
            }

            // A None from LoadTypeface becomes false through ValueOrDefault.
            return this.LoadTypeface(inputTtf)
                .Map(
                    typeface =>
                    {
                        try
                        {
                            return this.GeneratePreview(typeface, fontSize, text, outputImagePath);
                        }
                        catch (Exception e)
                        {
                            this.LogError("GeneratePreviewImage exception", e);
                            return false;
                        }
                        finally
                        {
                            // Runs whether the preview succeeded, returned false or threw.
                            typeface.Dispose();
                        }
                    })
                .ValueOrDefault();
        }

        private Option<Typeface> LoadTypeface(string ttfPath)
        {
            try
            {
                // Asset paths are relative to the assets folder, so the bundle prefix is removed
                // before the lookup.
                if (ttfPath.StartsWith(this._assetsPrefix))
                {
                    ttfPath = ttfPath.Substring(this._assetsPrefix.Length);
                }

                // Only an exception leads to the file fallback; a null result from CreateFromAsset
                // gives None directly.
                return Typeface.CreateFromAsset(Application.Context.Assets, ttfPath).SomeNotNull();
            }
            catch (Exception _)
            {
                // The file attempt uses the path after any prefix stripping done above.
                try
                {
                    return Typeface.CreateFromFile(ttfPath).SomeNotNull();
                }
                catch (Exception ex)
                {
                    this.LogError("LoadTypeface", ex);
                    return Option.None<Typeface>();
                }
            }
        }

        private bool GeneratePreview(Typeface typeface, double fontSize, string text, string outputPath)
        {
            using (TextPaint paint = CreateTextPaint(typeface, fontSize))
            {
                // Example: an ascent of -20 and a descent of 5 give ascent 20 and height
                // (int)(25.5) = 25 px.
                float ascent = -paint.Ascent();       // ascent() is negative
                int width = (int)(paint.MeasureText(text) + TextSizeHandicap);
                int height = (int)(ascent + paint.Descent() + TextSizeHandicap);

                this.LogDebug($"GeneratePreview text={text} bounds w={width} h={height}");

                // Argb8888 gives a transparent background behind the black text.
                using (Bitmap inputBitmap = Bitmap.CreateBitmap(width, height, Bitmap.Config.Argb8888))
                {
                    using (var canvas = new Canvas(inputBitmap))
                    {
                        // Putting the baseline at y = ascent makes the tallest glyph tops touch
                        // the bitmap's top edge.
                        canvas.DrawText(text, 0, ascent, paint);
                    }

                    return this.SaveBitmap(inputBitmap, outputPath);
                }
            }
        }

        private bool SaveBitmap(Bitmap inputBitmap, string outputPath)
        {
            try
            {
                using (var outStream = File.OpenWrite(outputPath))
                {
                    // PNG is lossless, so the quality value of 100 has no effect on the output.
                    inputBitmap.Compress(Bitmap.CompressFormat.Png, 100, outStream);
                }

                this.LogDebug($"SaveBitmap image saved to file {outputPath}");
                return true;
            }
            catch (Exception e)
            {
                // Every failure is logged and returned as false rather than thrown.
                this.LogError("SaveBitmap exception", e);
                return false;
            }
        }
    }
}
