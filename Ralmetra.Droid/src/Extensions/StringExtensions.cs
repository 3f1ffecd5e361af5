/*
 * Converts an HTML string into styled Android text, parsed in legacy mode.
 */
using Android.Text;

namespace Ralmetra.Droid.Extensions
{
    public static class StringExtensions
    {
        public static ISpanned GetFormattedHtml(this string source) =>
            Html.FromHtml(source, FromHtmlOptions.ModeLegacy);
    }
}
