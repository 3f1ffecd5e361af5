using Ralmetra.Kindle.Db.Publications.Model;

namespace Ralmetra.Kindle.Db.Extensions
{
    public static class KindlePublicationExtensions
    {
        /// <summary>
        /// Whether the publication's content is held locally: it is downloaded and its file is recorded.
        /// </summary>
        public static bool Exists(this IKindlePublication publication) => publication.IsDownloaded && publication.HasContent;
    }
}
