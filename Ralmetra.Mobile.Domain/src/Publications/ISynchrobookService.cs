/*
 * Connects a set of possible synchrobooks, reporting the result as a bool, and updates the link
 * between an ebook and an audiobook given by remote id.
 */
using System.Collections.Generic;

namespace Ralmetra.Mobile.Domain.Publications
{
    public interface ISynchrobookService
    {
        bool ConnectSynchrobooks(ISet<PossibleSynchrobook> possibleSynchrobooks);
        void UpdateSynchrobookConnection(long ebookRemoteId, long audiobookRemoteId);
    }
}
