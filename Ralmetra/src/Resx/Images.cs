namespace Ralmetra.Resx
{
    /// <summary>
    /// The names of the search screen's images, as the platform finds them among the app's drawables.
    /// </summary>
    public static class Search
    {
        public const string search_cover_placeholder = nameof(search_cover_placeholder);
    }

    /// <summary>
    /// The names of the app's shared images.
    /// </summary>
    public static class Res
    {
        public const string ic_trash = nameof(ic_trash);
    }
}
