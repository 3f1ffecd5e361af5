/*
 * Contract for device-side publication work: listing, storing and deleting publications under a
 * root path, updating their licence expiry, and reading one publication's stats.
 */
using System.Collections.Generic;
using System.IO;
using Ralmetra.Kindle.Common.Data;
using Optional;

namespace Ralmetra.Kindle.Common.Platform
{
	public interface IKindleDevice
	{
		void DeleteRalmetraPublications(string rootPath, IReadOnlyCollection<long> publicationRemoteIds);

		IEnumerable<IKindlePublicationOnDevice> ListRalmetraPublications(string rootPath);

		void StorePublication(string rootPath, string fileName, Stream dataStream);

		void UpdatePublicationsLicense(IList<IKindlePublicationOnDevice> publicationsOnDevice, System.DateTimeOffset expirationDate);

		/// <summary>
		/// The result is an Option, so a missing reading position comes back as None.
		/// </summary>
		Option<ReadLocation> GetReadingStats(string rootPath, long publicationId);
	}
}
