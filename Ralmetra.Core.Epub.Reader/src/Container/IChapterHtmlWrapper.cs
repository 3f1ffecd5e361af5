/*
 * Contract for the component that turns a chapter into pageable HTML and holds the layout
 * configuration it renders with. A config can be set whole through Configure or changed piece by
 * piece through the Update methods. OnConfigurationChanged reports changes with
 * ConfigChangedEventArgs.
 */
using Ralmetra.Core.Epub.Reader.Fonts;
using System;
using System.Text;

namespace Ralmetra.Core.Epub.Reader.Container
{
    public interface IChapterHtmlWrapper : IDisposable
    {
        ProcessedChapter Process(IChapter c, Int32 initPosition);

        Int32 PaginationScriptsLen { get; }
        void InlinePaginationHeader(StringBuilder sb, String uniqueCssName);
        void InlineHead(StringBuilder sb, String headContent);
        void ParseHead(Chapter c);
        
        String StripContent(String html);
        String GetContentDivStart();
        String GetContentDivEnd();

        void Configure(HtmlWrapperConfig config);
        HtmlWrapperConfig CurrentConfig { get; }

        Boolean UpdateScreenSize(Int32 w, Int32 h);
        Boolean UpdateFont(Int32 size, String name, Boolean bold);
        Boolean UpdateMargins(Int32 top, Int32 side);
        Boolean UpdateNightMode(Boolean night);
        HtmlWrapperConfig CreateDefaultConfig();

        Int32 EffectiveContentWidth { get; }
        Int32 EffectiveContentHeight { get; }

        /// <summary>
        /// Takes a config explicitly, so effective sizes can be computed for a config other than
        /// CurrentConfig.
        /// </summary>
        Int32 GetEffectiveHeight(HtmlWrapperConfig cfg);
        Int32 GetEffectiveWidth(HtmlWrapperConfig cfg);

        event Action<ConfigChangedEventArgs> OnConfigurationChanged;

        void AddCustomFont(AbstractCustomFont font);
        String GetFontFamily(String name);
    }
}
