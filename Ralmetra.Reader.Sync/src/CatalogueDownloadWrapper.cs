/*
 * Wraps a catalogue item response built with the base constructor, adding whether it is a sample
 * plus the full document's id and version.
 */
using Ralmetra.Core.Comm.Packets.Responses.Catalogue.New;

namespace Ralmetra.Reader.Sync
{
    internal class CatalogueDownloadWrapper : DetailedItemNewResponse
    {
        internal bool IsSample { get; private set; }
        internal long FullDocId { get; set; }
        internal long FullVersion { get; set; }

        internal CatalogueDownloadWrapper(DetailedItemNewResponse dir, bool sample)
            : base(dir)
        {
            IsSample = sample;
        }

        internal CatalogueDownloadWrapper()
            : base()
        {
        }
    }
}
