using System;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Font;
using Ralmetra.Mobile.IoC;
using Ralmetra.Viewer.Font.TTF;
using Optional;

namespace Ralmetra.Viewer.Font
{
    /// <summary>
    /// Draws a font's name in that font into an image kept with the font's record, once per font
    /// file: a stored image that still exists is reused. The default font has no file and gets
    /// no image.
    /// </summary>
    public class ViewerFontPreviewGenerator : IViewerFontPreviewGenerator
    {
        /// <summary>
        /// The preview label's text size.
        /// </summary>
        private const double PreviewFontSize = 14;

        private readonly IContainer _container;

        public ViewerFontPreviewGenerator(IContainer container)
        {
            _container = container ?? throw new ArgumentNullException(nameof(container));
        }

        public Option<string> UpdateImagePreview(ViewerFont viewerFont)
        {
            if (viewerFont == null) throw new ArgumentNullException(nameof(viewerFont));

            var fontFileService = _container.Resolve<IFontFileService>();
            return viewerFont.RegularPath.FlatMap(fontPath => _container.Resolve<IRealmFactory>().UseRepository<IFontRepository, Option<string>>(r =>
            {
                var fontItem = r.GetFontItemByPath(fontPath).ValueOr(() => r.CreateFontItem(fontPath));
                if (fontFileService.ImagePreviewFileExists(fontItem))
                {
                    return fontFileService.GetAbsolutePathForImagePreview(fontItem);
                }

                return fontFileService.CreateImagePreviewFileName().FlatMap(fileName =>
                {
                    var imagePath = fontFileService.GetAbsolutePathForImagePreview(fileName);
                    if (!_container.Resolve<ITtfPreviewImageGenerator>().GeneratePreviewImage(fontPath, imagePath, viewerFont.DisplayName, PreviewFontSize))
                    {
                        return Option.None<string>();
                    }

                    fontItem.UpdateImagePreviewFilePath(fontFileService.GetPathForImagePreview(fileName));
                    return imagePath.Some();
                });
            }));
        }
    }
}
