using Ralmetra.Mobile.Localization;

namespace Ralmetra.Mobile.UITests.Common.Utils;

/// <summary>
/// What the app tells the UI tests through its back doors: the app's own text for an
/// <see cref="AppTextResource"/>, so a test finds a toast or an info text in the app's language.
/// </summary>
public static class UiTestsShared
{
    /// <summary>
    /// The app's resource key for each text the tests ask for where the two names differ;
    /// the others go by their own name.
    /// </summary>
    private static readonly Dictionary<AppTextResource, string> ResourceKeys = new()
    {
        [AppTextResource.NoSearchResultInfo] = nameof(StringResources.Search_NoResult)
    };

    /// <summary>
    /// The app's text for the named <see cref="AppTextResource"/> (null where the app has no such
    /// text); a name that is no AppTextResource throws.
    /// </summary>
    public static string GetAppTextResource(string resourceId)
    {
        var resource = Enum.Parse<AppTextResource>(resourceId);
        var key = ResourceKeys.TryGetValue(resource, out var mapped) ? mapped : resource.ToString();
        return StringResources.ResourceManager.GetString(key, StringResources.Culture);
    }
}
