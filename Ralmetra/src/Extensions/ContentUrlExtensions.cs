using Optional;

namespace Ralmetra.Extensions;

/// <summary>
/// The reader's page asks for the book's files under these url prefixes.
/// </summary>
public static class ContentUrlExtensions
{
    private static readonly string[] ContentUrlPrefixes =
    {
        "file:///android_asset/",
        "viewer://ebook.content/",
        "file:///"
    };

    /// <summary>
    /// The content url prefix the text starts with (the longest that fits), or none.
    /// </summary>
    public static Option<string> GetContentUrlPrefix(this string text)
    {
        return ContentUrlPrefixes
            .FirstOrDefault(prefix => text.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
            .SomeNotNull();
    }
}
