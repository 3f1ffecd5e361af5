/*
 * Contract for choosing a publication's displayed cover: a local file or a placeholder.
 */
using Ralmetra.Kindle.Db.Publications.Model;

namespace Ralmetra.Kindle.Publication
{
    public interface IKindleCoverService
    {
        KindlePublicationCover RetrieveCover(IKindlePublication publication);
    }
}
