/*
 * Resizes downloaded cover images on Android and writes them out as JPEG files. Both conversions
 * decode the source on a worker thread and scale it to a target width while keeping the aspect
 * ratio. They cap the height at 1.5 times that width and free both bitmaps once compressing ends.
 * One form takes its width from the layout's cover width and reports success. The other takes the
 * width as an argument, writes at quality 100 and ignores compression errors.
 */
using Android.Graphics;
using Ralmetra.Droid.Extensions;
using Ralmetra.Mobile.Common;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Sync.Download.Cover;
using System;
using System.Threading.Tasks;


namespace Ralmetra.Droid {
    public class DroidCoverConverter : CoverConverter {
        private const double MaxHeightAspectRatio = 1.5;
        private const int JpgQuality = 90;
        /// <summary>
        /// Resolved from the IoC container on first use, not in the constructor.
        /// </summary>
        private ILayoutInfo LayoutInfo => _layoutInfo.Value;

        public DroidCoverConverter() {
        }

        private readonly Lazy<ILayoutInfo> _layoutInfo = new Lazy<ILayoutInfo>(
            () => IoCContainer.Instance.Resolve<ILayoutInfo>());

        /// <summary>
        /// Example: with CoverMaxWidthPx at 600 and a 1000×2000 source, the scale is 0.6 and the
        /// height 1200. That exceeds 900 (600×1.5), so the cover is written at 600×900. A 1000×1200
        /// source becomes 600×720. Returns false when compressing throws.
        /// </summary>
        protected async override Task<bool> InternalConvert(string source, string destination) {
            return await Task.Run(() => {
                using (var bitmap = BitmapFactory.DecodeFile(source)) {
                    var maxWidth = LayoutInfo.CoverMaxWidthPx;
                    var aspectRatio = (double)maxWidth / bitmap.Width;
                    var height = bitmap.Height * aspectRatio;
                    var maxHeight = maxWidth * MaxHeightAspectRatio;
                    if (height > maxHeight) {
                        height = (int)maxHeight;
                    }
                    using (var resizedBitmap = Bitmap.CreateScaledBitmap(bitmap, maxWidth, (int)height, true)) {
                        try {
                            resizedBitmap.CompressToFile(Bitmap.CompressFormat.Jpeg, JpgQuality, destination);
                            return true;
                        } catch (Exception) {
                            return false;
                        } finally {
                            bitmap.Recycle();
                            resizedBitmap.Recycle();
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Uses the same scaling and height cap as above, but with the caller's width. A failed
        /// compression gives the caller no signal.
        /// </summary>
        protected async override Task InternalConvert(string source, int width, string destination) {
            await Task.Run(() => {
                using (var bitmap = BitmapFactory.DecodeFile(source)) {
                    var aspectRatio = (double)width / bitmap.Width;
                    var height = bitmap.Height * aspectRatio;
                    var maxHeight = width * MaxHeightAspectRatio;
                    if (height > maxHeight) {
                        height = (int)maxHeight;
                    }
                    using (var resizedBitmap = Bitmap.CreateScaledBitmap(bitmap, width, (int)height, true)) {
                        try {
                            resizedBitmap.CompressToFile(Bitmap.CompressFormat.Jpeg, 100, destination);
                        } catch (Exception) { //Ignored
                        } finally {
                            bitmap.Recycle();
                            resizedBitmap.Recycle();
                        }
                    }
                }
            });
        }
    }
}
