using System.Net;
using Android.Text;
using Ralmetra.Epub;

namespace Ralmetra.Droid.Extensions
{
    public static class EpubTextSearchResultExtensions
    {
        /// <summary>
        /// A search list row's text: the phrase found, in bold, and the chapter it stands in.
        /// </summary>
        public static ISpanned GetFormattedText(this EpubTextSearchResult result) =>
            Html.FromHtml($"<b>{WebUtility.HtmlEncode(result.FoundPhrase)}</b> · {WebUtility.HtmlEncode(result.ChapterTitle)}", FromHtmlOptions.ModeLegacy);
    }
}
