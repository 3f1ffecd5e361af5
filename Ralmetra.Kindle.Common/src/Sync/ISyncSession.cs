using System.IO;
using System.Threading.Tasks;
using Ralmetra.Core.Comm.Packets.Requests;
using Ralmetra.Kindle.Common.Models;

namespace Ralmetra.Kindle.Common.Sync
{
    /// <summary>A session with the sync service for one Kindle: the plan's book list and the books' content.</summary>
    public interface ISyncSession
    {
        SessionData Session { get; }

        Task<BookMeta[]> GetNewBooksAsync();

        Task<Stream> GetContentStreamAsync(PublicationId book);

        Task CloseSessionAsync();
    }
}
