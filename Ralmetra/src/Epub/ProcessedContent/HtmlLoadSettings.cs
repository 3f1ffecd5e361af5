using Optional;
using Ralmetra.Mobile.Common.Data;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Settings;
using Ralmetra.Mobile.IoC;
using Ralmetra.Viewer.Font;

namespace Ralmetra.Epub.ProcessedContent
{
    /// <summary>
    /// The page's width and height, in the web view's units.
    /// </summary>
    public class PageSize
    {
        public PageSize(int width, int height)
        {
            Width = width;
            Height = height;
        }

        public int Width { get; }

        public int Height { get; }
    }

    /// <summary>
    /// What a chapter's HTML is laid out with: the page's size, margin and columns and the font
    /// size the builder is given, and the mode, alignment, line spacing, page animation, quote
    /// colour (the reader settings) and font (the viewer's font settings) as they stand when it
    /// is built.
    /// </summary>
    public class HtmlLoadSettings
    {
        private readonly PageSize _size;
        private readonly bool _hasTwoColumns;

        private HtmlLoadSettings(PageSize size, int margin, bool hasTwoColumns, double fontSize)
        {
            _size = size;
            _hasTwoColumns = hasTwoColumns;
            Margin = margin;
            FontSize = fontSize;
        }

        public int Margin { get; }

        public double FontSize { get; }

        public ViewerMode ViewerMode { get; private set; }

        public ViewerTextAlign TextAlignment { get; private set; }

        public Option<double> LineSpacing { get; private set; }

        public bool UsePageAnimation { get; private set; }

        public string NewQuoteColor { get; private set; }

        public ViewerFont Font { get; private set; }

        public int PageHeight() => _size.Height - 2 * Margin;

        /// <summary>
        /// With two columns, each column keeps a margin on either side.
        /// </summary>
        public int PageWidth() => _hasTwoColumns ? (_size.Width - 4 * Margin) / 2 : _size.Width - 2 * Margin;

        public class Builder
        {
            private readonly HtmlLoadSettings _settings;

            public Builder(PageSize size, int margin, bool hasTwoColumns, double fontSize)
            {
                _settings = new HtmlLoadSettings(size ?? throw new ArgumentNullException(nameof(size)), margin, hasTwoColumns, fontSize);
            }

            public HtmlLoadSettings Build()
            {
                var realmFactory = IoCContainer.Instance.Resolve<IRealmFactory>();
                using (var realm = realmFactory.GetInstance())
                {
                    var reader = realmFactory.GetRealmRepository<ISettingsRepository>(realm).Reader;
                    _settings.ViewerMode = reader.Mode;
                    _settings.TextAlignment = reader.TextAlignment;
                    _settings.LineSpacing = reader.LineSpacing;
                    _settings.UsePageAnimation = reader.UsePageAnimation;
                    _settings.NewQuoteColor = reader.NewQuoteColor;
                }

                _settings.Font = IoCContainer.Instance.Resolve<IViewerFontSettings>().CurrentFont;
                return _settings;
            }
        }
    }
}
