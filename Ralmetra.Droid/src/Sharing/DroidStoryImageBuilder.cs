/*
 * Renders a 1080x1920 JPEG story image for a share request, and loads local cover images for the
 * base builder. CreateStory scales the cover, tints the background from the cover's dominant
 * colour, and lays out the title, optional author and call-to-action text at a fixed width. It
 * then stacks the logo, cover and texts with fixed gaps and centres the whole block vertically.
 * GetLocalCoverImage decodes a cover file and keeps it only if it is at least 512 pixels wide,
 * unless low quality is accepted.
 */
using System;
using System.IO;
using Android.Graphics;
using Android.Text;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Droid.Extensions;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Localization;
using Ralmetra.Sharing;
using Optional;
using Optional.Unsafe;
using Xamarin.Essentials;
using Path = System.IO.Path;

namespace Ralmetra.Droid.Sharing
{
    public class DroidStoryImageBuilder : StoryImageBuilder
    {
        /// <summary>
        /// Used as a Paint alpha on the 0 to 255 scale, drawn over a white fill, so the dominant
        /// colour shows only as a light tint.
        /// </summary>
        private const int BackgroundOpacity = 102; // 40%
        private readonly IDroidTypefaceManager _droidTypefaceManager;

        public DroidStoryImageBuilder(IContainer container) : base(container)
        {
            _droidTypefaceManager = container.Resolve<IDroidTypefaceManager>();
        }

        protected override Option<string> CreateStory(ShareRequest model, ICoverImage coverImage, string storyFilePath)
        {
            // Draw story image
            DroidCoverImage coverImageDroid = coverImage as DroidCoverImage ??
                throw new ArgumentOutOfRangeException(nameof(coverImage));
            
            Bitmap scaledBitmap = coverImageDroid.Image.ScaleBitmap(512);
            string colorHex = scaledBitmap.GetDominantColor("#FFFFFF");
            TextPaint robotPaint = GetRobotFont();
            StaticLayout bookTitleLayout = PrepareTextLayout(GetMontserratFont(), model.Title);
            Option<StaticLayout> authorLayout = model.Author.Map(author => PrepareTextLayout(GetMontserratFont(), author));
            // Zero when there is no author. This also removes the author's trailing gap from the
            // height sum below.
            int authorHeight = authorLayout.Match(authorLayoutValue => authorLayoutValue.Height, () => 0);
            StaticLayout clickLayout = PrepareTextLayout(robotPaint, StringResources.ShareStoryGoTo);

            // 224 is the logo slot (a 144-pixel logo plus 80 of space). For example, a 512-pixel
            // cover, a 110-pixel title, no author and a 60-pixel call-to-action give
            // 224+512+80+110+40+60 = 1026.
            int totalHeight = 224 + scaledBitmap.Height + 80 + bookTitleLayout.Height
                              + 40 + authorHeight + (authorHeight > 0 ? 40 : 0)
                              + clickLayout.Height;
            // With 1026 this gives (1920 - 1026) / 2 = 447. Content taller than 1920 makes this
            // negative and clips the top.
            int currentY = (1920 - totalHeight) / 2;
            
            using (Bitmap storyBitmap = Bitmap.CreateBitmap(1080, 1920, Bitmap.Config.Argb8888))
            {
                using (Canvas canvas = new Canvas(storyBitmap))
                {
                    DrawBackground(canvas, colorHex);
                    DrawLogo(canvas, currentY);
                    currentY += 224;
                    // x 284 centres the cover when it is 512 pixels wide: (1080 - 512) / 2 = 284.
                    canvas.DrawImage(scaledBitmap, 284, currentY);
                    currentY += scaledBitmap.Height + 80;
                    // x 200 centres the 680-pixel-wide text layouts: (1080 - 680) / 2 = 200.
                    canvas.DrawText(bookTitleLayout, 200, currentY);
                    currentY += bookTitleLayout.Height + 40;
                    authorLayout.MatchSome(canvas, currentY,
                        (layout, canvasValue, currentYValue) =>
                        {
                            canvasValue.DrawText(layout, 200, currentYValue);
                        });
                    // Advances past the author and its gap only when it has height, keeping the
                    // drawing in step with totalHeight.
                    if (authorHeight > 0)
                    {
                        currentY += authorHeight + 40;
                    }
                    canvas.DrawText(clickLayout, 200, currentY);
                }
                // Written at JPEG quality 100 to the path the caller supplied, which is also the
                // value returned.
                storyBitmap.CompressToFile(Bitmap.CompressFormat.Jpeg, 100, storyFilePath);
            }

            //return final file
            return storyFilePath.Some();
        }

        /// <summary>
        /// Returns None when the file is missing, when decoding throws, or when the image is
        /// narrower than 512 pixels and low quality is not accepted. A rejected bitmap is recycled
        /// and released rather than kept.
        /// </summary>
        protected override Option<ICoverImage> GetLocalCoverImage(string coverImageUri, bool acceptLowQualityCover=false)
        {
            Option<ICoverImage> result = Option.None<ICoverImage>();
            if (!FileService.CheckFileExists(coverImageUri))
            {
                return result;
            }

            try
            {
                var options = new BitmapFactory.Options();
                var img = BitmapFactory.DecodeFile(Path.GetFullPath(coverImageUri), options);
                if (acceptLowQualityCover || img.Width >= 512)
                {
                    var coverImage = new DroidCoverImage(img);
                    result = coverImage.Some<ICoverImage>();
                }
                else
                {
                    img.Recycle();
                    options.Dispose();
                    img.Dispose();
                }
            }
            catch (Exception e)
            {
                this.LogWarning(nameof(GetLocalCoverImage), e);
            }

            return result;
        }

        private static void DrawBackground(Canvas canvas, string colorHex)
        {
            canvas.DrawColor(Color.White);
            
            Paint paint = new Paint()
            {
                Color = Color.ParseColor(colorHex),
                Alpha = BackgroundOpacity
            };
            paint.SetStyle(Paint.Style.Fill);
            canvas.DrawRect(0f, 0f, 1080f, 1920f, paint);

            canvas.Save();
        }

        private static void DrawLogo(Canvas canvas, int y)
        {
            // 338 centres the scaled logo: (1080 - 404) / 2 = 338.
            const int x = 338;
            Bitmap logo = BitmapFactory.DecodeResource(Xamarin.Essentials.Platform.CurrentActivity.Resources, Resource.Drawable.logo_full_violet);
            // Fixed at 404x144; the 144 height plus an 80-pixel gap makes the 224 offset used in
            // CreateStory.
            logo = Bitmap.CreateScaledBitmap(logo, 404, 144, true);
            canvas.DrawImage(logo, x, y);
        }

        private static StaticLayout PrepareTextLayout(TextPaint paint, string text)
        {
            // A fixed 680-pixel width with centred alignment and no extra line spacing. The text
            // wraps inside this width and grows downward, which is what the Height values in
            // CreateStory measure.
            return new StaticLayout(text, paint, 680, Layout.Alignment.AlignCenter, 1f, 0f, false);
        }

        private TextPaint GetMontserratFont()
        {
            // 46-pixel semibold Montserrat in black, used for the title and author.
            var paint = new TextPaint
            {
                TextSize = 46f,
                Color = Color.Black,
                AntiAlias = true
            };
            paint.SetTypeface(_droidTypefaceManager.MontserratSemiBold);
            return paint;
        }
        
        private TextPaint GetRobotFont()
        {
            // A slightly larger 48-pixel Roboto in black, used only for the call-to-action line.
            var paint = new TextPaint
            {
                TextSize = 48f,
                Color = Color.Black,
                AntiAlias = true
            };
            paint.SetTypeface(_droidTypefaceManager.Roboto);
            return paint;
        }
    }
}
