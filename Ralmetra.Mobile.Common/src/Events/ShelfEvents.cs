using System;
using Ralmetra.Core.Utils.Client;

namespace Ralmetra.Mobile.Common.Events
{
    /// <summary>
    /// Changes of the user's collections (shelves), published through EventsHub.
    /// </summary>
    public static class ShelfEvents
    {
        /// <summary>A collection was marked as removed.</summary>
        public sealed class ShelfRemoved
        {
            private ShelfRemoved(Guid shelfId)
            {
                ShelfId = shelfId;
            }

            public Guid ShelfId { get; }

            public static void Publish(Guid shelfId) => EventsHub.Publish(new ShelfRemoved(shelfId));
        }
    }
}
