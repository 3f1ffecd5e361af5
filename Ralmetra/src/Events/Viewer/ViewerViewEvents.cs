using Microsoft.Maui.Controls;
using Ralmetra.Core.Utils.Client;

namespace Ralmetra.Events.Viewer
{
    /// <summary>
    /// What the reader's views tell the platform's lists that draw their own rows.
    /// </summary>
    public static class ViewerViewEvents
    {
        /// <summary>
        /// The contents panel took the styles of the reader's mode: its rows' background, texts,
        /// times, separators and the chapters' colours before and after the reading point.
        /// </summary>
        public class ViewerTocThemeUpdated
        {
            public ViewerTocThemeUpdated(Style tocGridStyle, Style tocContentLabelStyle, Style tocTimeLabelStyle, Style tocSeparatorStyle, Style chapterLabelStyle)
            {
                TocGridStyle = tocGridStyle;
                TocContentLabelStyle = tocContentLabelStyle;
                TocTimeLabelStyle = tocTimeLabelStyle;
                TocSeparatorStyle = tocSeparatorStyle;
                ChapterLabelStyle = chapterLabelStyle;
            }

            public Style TocGridStyle { get; }

            public Style TocContentLabelStyle { get; }

            public Style TocTimeLabelStyle { get; }

            public Style TocSeparatorStyle { get; }

            public Style ChapterLabelStyle { get; }

            public static void Publish(ViewerTocThemeUpdated theme) => EventsHub.Publish(theme);
        }

        /// <summary>
        /// The search list took the styles of the reader's mode: its separators and result texts.
        /// </summary>
        public class SearchViewerThemeUpdated
        {
            public SearchViewerThemeUpdated(Style menuBoxStyle, Style menuResultLabelStyle)
            {
                MenuBoxStyle = menuBoxStyle;
                MenuResultLabelStyle = menuResultLabelStyle;
            }

            public Style MenuBoxStyle { get; }

            public Style MenuResultLabelStyle { get; }

            public static void Publish(SearchViewerThemeUpdated theme) => EventsHub.Publish(theme);
        }
    }
}
