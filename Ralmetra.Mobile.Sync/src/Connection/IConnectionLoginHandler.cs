/*
 * Declares two login calls on a core connection, one with stats and one without, each returning a
 * bool.
 */
using Ralmetra.Core.Comm.Client;

namespace Ralmetra.Mobile.Sync.Connection;

public interface IConnectionLoginHandler
{
    bool LoginWithStats(ICoreConnection connection);

    bool LoginWithoutStats(ICoreConnection connection);
}
