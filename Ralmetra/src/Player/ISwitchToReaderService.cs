/*
 * Decides a switch action for a publication and returns either a SwitchToReaderResult or a string
 * in the failure case.
 */
using Optional;

namespace Ralmetra.Player
{
    public interface ISwitchToReaderService
    {
        Option<SwitchToReaderResult, string> DetermineSwitchAction(Guid publicationId);
    }
}
