using System.Collections.Generic;
using System.Linq;
using Ralmetra.Kindle.Db.Publications.Model;

namespace Ralmetra.Shelf.Kindle.Publication
{
    public class KindlePublicationModelFactory : IKindlePublicationModelFactory
    {
        public IEnumerable<IKindlePublicationModel> BuildFromPublications(IEnumerable<IKindlePublication> publications) =>
            publications.Select(publication => (IKindlePublicationModel)new KindlePublicationModel(publication)).ToList();
    }
}
