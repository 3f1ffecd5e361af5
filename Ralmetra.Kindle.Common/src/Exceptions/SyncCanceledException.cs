using System;

namespace Ralmetra.Kindle.Common.Exceptions
{
    /// <summary>The synchronization was stopped (its flow disposed) while it ran.</summary>
    public class SyncCanceledException : Exception
    {
        public SyncCanceledException() : base("Synchronization was canceled")
        {
        }
    }
}
