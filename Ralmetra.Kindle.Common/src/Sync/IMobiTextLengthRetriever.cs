using System.IO;
using System.Threading.Tasks;

namespace Ralmetra.Kindle.Common.Sync
{
    /// <summary>Reads how long a book's text is, so reading points can be sent as a percentage.</summary>
    public interface IMobiTextLengthRetriever
    {
        Task<MobiTextLengthData> GetTextLengthAsync(Stream mobiStream);
    }
}
