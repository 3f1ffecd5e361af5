/*
 * Deletes sample records, looks them up by version id, and counts them.
 */
namespace Ralmetra.Mobile.Common.Publication
{
    public interface ISampleInfoRepository
    {
        void Delete(long id, long version, bool forBook);

        ISampleInfoWrapper GetByVersionId(long id);

        int GetCount();
    }
}
