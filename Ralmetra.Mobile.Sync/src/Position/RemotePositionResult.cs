/*
 * Immutable value describing one remote position fetch: the publication's local and remote ids,
 * the caller's local position (possibly none) and the position the server returned.
 */
using Optional;
using System;
using System.Runtime.CompilerServices;

namespace Ralmetra.Mobile.Sync.Position
{
    public struct RemotePositionResult
    {
        public RemotePositionResult(PositionImportSyncItem syncItem, Option<long> localPosition, long remotePosition)
        {
            // Guid and long are value types, so the result keeps no reference to the sync item.
            LocalId = syncItem.LocalId;
            RemoteId = syncItem.RemoteId;
            LocalPosition = localPosition;
            RemotePosition = remotePosition;
        }

        public Guid LocalId { get; }

        public long RemoteId { get; }

        public Option<long> LocalPosition { get; }

        public long RemotePosition { get; }
        public override string ToString()
        {
            return $"LocalId: {LocalId}, RemoteId: {RemoteId}, LocalPosition: {LocalPosition}, RemotePosition: {RemotePosition}";
        }
    }
}
