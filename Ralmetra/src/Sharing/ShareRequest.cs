using Optional;
using Ralmetra.Shelf.Publication;

namespace Ralmetra.Sharing
{
    /// <summary>
    /// What is shared of a publication: its ids, title and author, the cover kept on the device and
    /// the address of the publication's cover on the server.
    /// </summary>
    public class ShareRequest
    {
        private ShareRequest(Guid localId, long remoteId, string title, Option<string> author, string coverUri, Option<string> coverUrl)
        {
            LocalId = localId;
            RemoteId = remoteId;
            Title = title;
            Author = author;
            CoverUri = coverUri;
            CoverUrl = coverUrl;
        }

        public static ShareRequest Create(IPublicationModel model)
        {
            if (model == null)
            {
                throw new ArgumentNullException(nameof(model));
            }

            return new ShareRequest(model.Publication.LocalId, model.Publication.RemoteId, model.Title,
                model.Author.SomeNotNull(), model.CoverUrl, model.Publication.CoverUrl);
        }

        public Guid LocalId { get; }

        public long RemoteId { get; }

        public string Title { get; }

        public Option<string> Author { get; }

        /// <summary>The cover file on the device.</summary>
        public string CoverUri { get; }

        /// <summary>The cover's address on the server, when the publication has one.</summary>
        public Option<string> CoverUrl { get; }
    }
}
