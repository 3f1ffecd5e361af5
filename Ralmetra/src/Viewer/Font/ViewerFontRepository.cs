using System;
using System.Collections.Generic;
using System.Linq;
using Ralmetra.Mobile.Common;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Font;
using Ralmetra.Mobile.IoC;
using Optional.Unsafe;

namespace Ralmetra.Viewer.Font
{
    /// <summary>
    /// The fonts the reader offers: the default font and the fonts shipped in the app's assets,
    /// then up to MaxExternalFonts fonts found on the device (read from the font table at Init).
    /// Previews of the shipped fonts are made once, at Init or at the first GetInternalFonts.
    /// </summary>
    public class ViewerFontRepository : IViewerFontRepository
    {
        public const int MaxExternalFonts = 30;

        /// <summary>
        /// Name (display and family name, as the reader settings store it) and asset file of each
        /// font shipped with the app (in the assets' Fonts folder).
        /// </summary>
        private static readonly (string Name, string File)[] EmbeddedFonts =
        {
            ("Droid Serif", "Fonts/DroidSerif.ttf"),
            ("DejaVu Serif", "Fonts/DejaVuSerif.ttf"),
            ("Inconsolata", "Fonts/Inconsolata.otf"),
            ("Liberation Serif", "Fonts/LiberationSerif.ttf"),
            ("Neuton", "Fonts/Neuton.ttf"),
            ("Paratype Sans", "Fonts/PT.ttf"),
            ("Roboto", "Fonts/Roboto.ttf"),
            ("Sanchez", "Fonts/Sanchez.otf"),
            ("Brygada 1918", "Fonts/Brygada1918-Regular.otf"),
        };

        private readonly IContainer _container;
        private readonly object _sync = new object();
        private List<ViewerFont> _internalFonts;
        private List<ViewerFont> _externalFonts;
        private bool _internalPreviewsUpdated;

        public ViewerFontRepository(IContainer container)
        {
            _container = container ?? throw new ArgumentNullException(nameof(container));
        }

        public void Init()
        {
            var internalFonts = GetInternalFonts();
            var externalFonts = _container.Resolve<IRealmFactory>().UseRepository<IFontRepository, List<ViewerFont>>(r =>
                r.GetAllFontFiles()
                    .ToList()
                    .Where(file => file.FontFamily.HasValue)
                    .Select(file => ViewerFont.External(file.FontFamily.ValueOrFailure(), file.FontFamily.ValueOrFailure(), file.FilePath).Create())
                    .Take(MaxExternalFonts)
                    .ToList());
            var previewGenerator = _container.Resolve<IViewerFontPreviewGenerator>();
            externalFonts.ForEach(font => previewGenerator.UpdateImagePreview(font));

            lock (_sync)
            {
                _externalFonts = externalFonts;
            }
        }

        /// <summary>
        /// Throws InvalidOperationException before Init.
        /// </summary>
        public IEnumerable<ViewerFont> GetFonts()
        {
            List<ViewerFont> externalFonts;
            lock (_sync)
            {
                externalFonts = _externalFonts ?? throw new InvalidOperationException($"{nameof(Init)} must be called before {nameof(GetFonts)}");
            }

            return GetInternalFonts().Concat(externalFonts).ToList();
        }

        public IEnumerable<ViewerFont> GetInternalFonts()
        {
            bool updatePreviews;
            lock (_sync)
            {
                _internalFonts ??= CreateInternalFonts();
                updatePreviews = !_internalPreviewsUpdated;
                _internalPreviewsUpdated = true;
            }

            if (updatePreviews)
            {
                var previewGenerator = _container.Resolve<IViewerFontPreviewGenerator>();
                _internalFonts.Where(font => font.Kind == ViewerFontKind.Embedded).ToList()
                    .ForEach(font => previewGenerator.UpdateImagePreview(font));
            }

            return _internalFonts.ToList();
        }

        private List<ViewerFont> CreateInternalFonts()
        {
            var assetsPrefix = _container.Resolve<IPlatformInfo>().BundleAssetsUrlPrefix ?? string.Empty;
            return new[] { ViewerFont.Default }
                .Concat(EmbeddedFonts.Select(font => ViewerFont.Embedded(font.Name, font.Name, assetsPrefix + font.File).Create()))
                .ToList();
        }
    }
}
