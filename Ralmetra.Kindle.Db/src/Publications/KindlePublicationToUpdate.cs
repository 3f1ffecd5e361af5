/*
 * Pairs a stored publication with the list item that describes its new version. Both are required
 * in the constructor, and UpdateVersion later consumes them.
 */
using System;
using Ralmetra.Core.Comm.Data.ListItems;
using Ralmetra.Kindle.Db.Publications.Model;

namespace Ralmetra.Kindle.Db.Publications
{
    public class KindlePublicationToUpdate
    {
        public KindlePublicationToUpdate(IKindlePublication localPublication, AbstractListItem document)
        {
            LocalPublication = localPublication ?? throw new ArgumentNullException(nameof(localPublication));
            Document = document ?? throw new ArgumentNullException(nameof(document));
        }

        public IKindlePublication LocalPublication { get; }

        public AbstractListItem Document { get; }
    }
}
