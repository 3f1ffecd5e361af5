/*
 * Holds one publication to be stored and rejects null in its constructor.
 */
using System;
using Ralmetra.Kindle.Db.Publications.Model;

namespace Ralmetra.Kindle.Db.Publications
{
    public class KindlePublicationToStore
    {
        public KindlePublicationToStore(IKindlePublication publication)
        {
            Publication = publication ?? throw new ArgumentNullException(nameof(publication));
        }

        public IKindlePublication Publication { get; }
    }
}
