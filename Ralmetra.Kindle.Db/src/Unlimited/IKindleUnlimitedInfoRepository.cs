/*
 * Repository for the current Unlimited status. It can read that status, reset it, or overwrite it
 * from a server response.
 */
using Ralmetra.Core.Comm.Packets.Responses.Unlimited;
using Ralmetra.Kindle.Db.DataAccess;
using Ralmetra.Kindle.Db.Unlimited.Models;

namespace Ralmetra.Kindle.Db.Unlimited;

public interface IKindleUnlimitedInfoRepository : IKindleRealmRepository
{
    IKindleUnlimitedInfo GetCurrent();
    void Reset();
    void Update(AbstractUnlimitedResponse update);
}
