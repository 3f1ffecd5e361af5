/*
 * Sample checks and deletion keyed by id and version, with a flag choosing book samples, plus a
 * lookup by version id and a count.
 */
namespace Ralmetra.Reader.Db.Documents
{
    internal interface ISampleMapping
    {
        bool sampleExists(long id, long ver, bool forBook);

        void delete(long id, long ver, bool forBook);

        SampleInfo getByVersionId(long id);

        int GetCount();
    }
}
