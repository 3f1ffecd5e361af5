using System;
using System.Threading.Tasks;
using Ralmetra.Kindle.Utils.Client.Extensions;

namespace Ralmetra.Kindle.Common.Sync
{
    public static class SyncSessionExtensions
    {
        /// <summary>
        /// Closes the session if there is one; a failure to close is only logged, since the
        /// session's work is already done or given up.
        /// </summary>
        public static async Task CloseSafelyAsync(this ISyncSession session)
        {
            if (session == null)
            {
                return;
            }

            try
            {
                await session.CloseSessionAsync();
            }
            catch (Exception e)
            {
                nameof(SyncSessionExtensions).LogWarning("closing the sync session failed", e);
            }
        }
    }
}
