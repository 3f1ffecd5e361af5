using System.Collections.Generic;
using System.Threading.Tasks;

namespace Ralmetra.Core.Api3.AvailableFormats.Client
{
    public interface IAvailableFormatsClient
    {
        /// <summary>
        /// SaleChannels is combined as flags; the default asks for both Storefront and ApiV3.
        /// </summary>
        IAsyncEnumerable<AvailableFormatsResponseDTO> GetEbooksAvailableFormats(IEnumerable<long> ids,
            SaleChannels saleChannel = SaleChannels.Storefront | SaleChannels.ApiV3);

        /// <summary>
        /// Formats of audiobooks are reported alongside the e-book format named here, "epub" unless
        /// given.
        /// </summary>
        IAsyncEnumerable<AvailableFormatsResponseDTO> GetAudiosAvailableFormats(IEnumerable<long> ids, string ebookFormat = "epub",
            SaleChannels saleChannel = SaleChannels.Storefront | SaleChannels.ApiV3);

        Task<AvailableLinkedEbookResponseDTO> GetAvailableLinkedEbookAsync(long audioId);
    }
}
