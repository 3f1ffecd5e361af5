/*
 * Declares reading and sending the reading position of a version. Remote fetches publish to a
 * result stream, and delayed, optionally repeating sends are cancelled by the same pair of version
 * id and owner id.
 */
using System;
using System.Threading.Tasks;
using Ralmetra.Mobile.Common.Publication;

namespace Ralmetra.Mobile.Common.Reporting
{
    public interface IBookPositionService
    {
        IObservable<RemotePositionResult> RemotePositionStream
        {
            get;
        }

        Task GetRemotePosition(long versionInfoId, long localPosition, TimeSpan? interval = null);

        Task SendPosition(long versionInfoId, Guid ownerId, bool forceSend = false);

        Task SendPositionWithDelay(long versionInfoId, Guid ownerId, TimeSpan delay, bool repeat); 

        void CancelSendingPositionWithDelay(long versionInfoId, Guid ownerId);
    }
}
