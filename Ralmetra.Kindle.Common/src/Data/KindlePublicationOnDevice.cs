/*
 * Immutable record of one publication found on the device, holding its remote id, file path and
 * title.
 */
using System;

namespace Ralmetra.Kindle.Common.Data
{
	public class KindlePublicationOnDevice : IKindlePublicationOnDevice
	{
		public KindlePublicationOnDevice(long remoteId, string filePath, string title)
		{
			RemoteId = remoteId;
			// A null file path or title throws ArgumentNullException; remoteId is taken as given.
			FilePath = filePath ?? throw new ArgumentNullException(nameof(filePath));
			Title = title ?? throw new ArgumentNullException(nameof(title));
		}

		public long RemoteId { get; }
		public string FilePath { get; }
		public string Title { get; }
	}
}
