using System.Collections.Generic;
using System.Threading.Tasks;

namespace Ralmetra.Core.Api3.AvailableFormats.Client
{
    public interface IAvailableFormatsClient
    {
        /// <summary>
        /// SaleChannels is combined as flags; the default asks for both Retail and Unlimited.
        /// </summary>
        IAsyncEnumerable<AvailableFormatsResponseDTO> GetEbooksAvailableFormats(IEnumerable<long> ids,
            SaleChannels saleChannel = SaleChannels.Retail | SaleChannels.Unlimited);

        /// <summary>
        /// Formats of audiobooks are reported alongside the e-book format named here, "epub" unless
        /// given.
        /// </summary>
        IAsyncEnumerable<AvailableFormatsResponseDTO> GetAudiosAvailableFormats(IEnumerable<long> ids, string ebookFormat = "epub",
            SaleChannels saleChannel = SaleChannels.Retail | SaleChannels.Unlimited);

        Task<AvailableLinkedEbookResponseDTO> GetAvailableLinkedEbookAsync(long audioId);
    }
}
