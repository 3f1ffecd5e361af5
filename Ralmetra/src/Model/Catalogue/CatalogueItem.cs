/*
 * Works out how a catalogue entry is shown from the configured unlimited-access level and the
 * latest stored version for the description's Id. CanBeRead needs a latest version that has
 * downloaded content. CanBeDownloaded and IsPriceShown are both false whenever CanBeRead is true.
 */
using Ralmetra.Core.Comm.Packets.Responses.Catalogue.New;
using Ralmetra.Reader.Db;
using Ralmetra.Reader.Db.Documents;

namespace Ralmetra.Model.Catalogue
{
    public class CatalogueItem
    {
        public ItemDescriptionNew Description { get; set; }

        public bool IsPriceShown => Config.Instance.GetUnlimitedAccess() == UnlimitedAccess.NONE && !CanBeDownloaded && !CanBeRead;

        public bool CanBeDownloaded
        {
            get
            {
                var hasUnlimitedAccess = Config.Instance.GetUnlimitedAccess() == UnlimitedAccess.FULL;
                // Same as !CanBeRead && (full access || a latest version exists); for example,
                // with no full access and no stored version the result is false.
                return hasUnlimitedAccess && !CanBeRead
                    || !hasUnlimitedAccess && VersionInfo.getLatestVersion(Description.Id) != null && !CanBeRead;
            }
        }

        public bool CanBeRead
        {
            get
            {
                var version = VersionInfo.getLatestVersion(Description.Id);
                if (version == null)
                {
                    return false;
                }

                return version.HasDownloadedContent();
            }
        }

        public bool MarkedAsRead { get; set; }

        public int Progress { get; set; }
    }
}
