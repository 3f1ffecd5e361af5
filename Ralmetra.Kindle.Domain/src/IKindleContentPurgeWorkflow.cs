/*
 * Declares purging content: all of it, by remote publication id, or unused.
 */
namespace Ralmetra.Kindle.Domain;

public interface IKindleContentPurgeWorkflow
{
    void PurgeAllContent();
    void PurgeContentByRemoteId(IReadOnlyCollection<long> publicationRemoteIds);
    void PurgeUnusedContent();
}
