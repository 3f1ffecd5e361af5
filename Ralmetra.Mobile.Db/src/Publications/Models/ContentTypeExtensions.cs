/*
 * Maps a content type to the presentation mode it opens in, returning an empty Option for types
 * that have no matching mode.
 */
using Optional;

namespace Ralmetra.Mobile.Db.Publications.Models
{
    public static class ContentTypeExtensions
    {
        public static Optional.Option<Common.Data.PresentationMode> ToPresentationMode(this Common.Data.ContentType contentType)
        {
            switch (contentType)
            {
                case Common.Data.ContentType.Ebook:
                    return Common.Data.PresentationMode.Raw.Some();
                case Common.Data.ContentType.Audiobook:
                    return Common.Data.PresentationMode.Audio.Some();
                // Every other content type yields None, so callers must handle an absent mode
                // rather than expect a fallback.
                default:
                    return Optional.Option.None<Common.Data.PresentationMode>();
            }
        }
    }
}
