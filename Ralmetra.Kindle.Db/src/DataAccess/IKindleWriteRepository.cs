/*
 * A Realm repository whose stored data can be erased through Clear.
 */
namespace Ralmetra.Kindle.Db.DataAccess;

public interface IKindleWriteRepository : IKindleRealmRepository
{
    void Clear();
}
