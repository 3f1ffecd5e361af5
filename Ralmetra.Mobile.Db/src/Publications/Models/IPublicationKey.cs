/*
 * Wraps the EncryptionKey held for a publication, reached through IPublication.Key.
 */
using Ralmetra.Core.Utils.Encryption;

namespace Ralmetra.Mobile.Db.Publications.Models
{
    public interface IPublicationKey
    {
        EncryptionKey Key { get; }
    }
}
