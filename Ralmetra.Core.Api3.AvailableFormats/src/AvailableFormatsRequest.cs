/*
 * Holds the book ids, the ebook format name and the sale channels to query, all fixed once built.
 */
namespace Ralmetra.Core.Api3.AvailableFormats
{
    public sealed class AvailableFormatsRequest
    {
        /// <summary>
        /// By default the request asks for epub in Retail and Unlimited, combined as flags into the
        /// value 3.
        /// </summary>
        public AvailableFormatsRequest(long[] ids, string ebookFormat = "epub", SaleChannels saleChannel = (SaleChannels.Retail | SaleChannels.Unlimited))
        {
            Ids = ids;
            EbookFormat = ebookFormat;
            SaleChannel = saleChannel;
        }

        public long[] Ids { get; }
        public string EbookFormat { get; }
        public SaleChannels SaleChannel { get; }
    }
}
