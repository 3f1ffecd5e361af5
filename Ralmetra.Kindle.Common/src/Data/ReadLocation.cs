/*
 * Immutable reading position for one publication, pairing its remote id with its furthest and last
 * reading points.
 */
namespace Ralmetra.Kindle.Common.Data
{
	public class ReadLocation
	{
		public ReadLocation(long remoteId, long furthestReadingPoint, long lastReadingPoint)
		{
			RemoteId = remoteId;
			FurthestReadingPoint = furthestReadingPoint;
			LastReadingPoint = lastReadingPoint;
		}

		public long RemoteId { get; }
		public long FurthestReadingPoint { get; }
		public long LastReadingPoint { get; }
	}
}
