/*
 * Builds the sync items sent for a publication's metadata, reading position and rating, along with
 * their modification timestamps. Missing times fall back to 1.
 */
using Ralmetra.Core.Comm.Data.Enums;
using Ralmetra.Core.Comm.Data.ListItems.CustomSync;
using Ralmetra.Mobile.Db.Publications.Models;
using Optional.Unsafe;

namespace Ralmetra.Mobile.Sync.Extensions;

internal static class PublicationExtensions
{
	/// <summary>
	/// TimeSpan ticks per millisecond (10 × 1000 = 10,000), so dividing ticks by it yields
	/// milliseconds.
	/// </summary>
	private const int Ticks = 10 * 1000;

	/// <summary>
	/// Milliseconds from the last metadata sync to the last access, or 1 if either time is missing.
	/// Example: an access 2.5 s after the sync gives 25,000,000 / 10,000 = 2500. An access before
	/// the sync gives a negative value.
	/// </summary>
	internal static long MetadataModificationTimeStamp(this IPublication publication) =>
		publication.LastMetaDataSync.Match(
			lastSync => publication.LastAccess.Map(lastAccess => (lastAccess.Subtract(lastSync).Ticks / Ticks)).ValueOr(1),
			() => 1);

	/// <summary>
	/// Progress is cast to short, and the dates lose their offset through DateTimeOffset.DateTime.
	/// </summary>
	internal static BookSync CreateMetaSyncItem(this IPublication publication) => new(publication.RemoteId, publication.Version)
	{
		AccessCount = publication.AccessCount,
		EndDate = publication.EndDate.Map(x => x.DateTime).ToNullable(),
		ModificationTimestamp = publication.MetadataModificationTimeStamp(),
		Progress = (short)publication.Progress,
		StartDate = publication.StartDate.Map(x => x.DateTime).ToNullable(),
		SyncWithFacebook = false,
		TimeSpent = publication.TimeSpentSeconds
	};

	internal static SimpleBookSync CreatePositionSyncItem(this IPublication publication, long modificationTimeStamp) => new(
		publication.RemoteId, publication.Version, CustomSyncType.LastPosition)
		{
			Value = publication.LastAccessPosition.ToNullable(),
			ModificationTimestamp = modificationTimeStamp
		};

	internal static SimpleBookSync CreateRatingSyncItem(this IPublication publication)
	{
		var rating = publication.Rating.ToNullable();
		var item = new SimpleBookSync(publication.RemoteId, publication.Version, CustomSyncType.Rating);
		item.Value = rating;

		item.ModificationTimestamp = publication.RatingModificationTimeStamp();

		return item;
	}

	internal static long RatingModificationTimeStamp(this IPublication publication) =>
		publication.RatingTimeSinceEdit.ValueOr(1);

	internal static SyncItemId GenerateSynchronizationId(this IPublication publication) =>
		new BookSync(publication.RemoteId).SynchronizationId;
}
