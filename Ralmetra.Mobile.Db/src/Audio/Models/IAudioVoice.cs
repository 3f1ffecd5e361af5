/*
 * Shape of one stored audiobook voice: its remote ids, lector, version, and flags for default
 * choice, updates, notification and conflict, with mutators that move those flags. EbookRemoteId
 * is an Option because a voice need not be tied to an ebook, while UpdateEbookConnection sets it
 * from a plain id.
 */
using System;
using System.ComponentModel;
using Ralmetra.Mobile.Db.Models;
using Optional;
namespace Ralmetra.Mobile.Db.Audio.Models
{
	public interface IAudioVoice : IPersistedItem, INotifyPropertyChanged
	{
		Guid LocalId { get; }

		long AudiobookRemoteId { get; }

		Option<long> EbookRemoteId { get; }

		string LectorName { get; }

		bool IsArtificial { get; }

		bool NeedsGeneration { get; }

		bool IsUnlimited { get; }

		long AudiobookVersion { get; }

		DateTimeOffset LastUpdateCheckDateTime { get; }

		bool IsDefault { get; }

		bool RequireManualUpdate { get; }

		bool UserWasNotified { get; }

		bool RequireNotification { get; }

		bool Conflict { get; }

		bool WaitingForAudioGeneration { get; }

		void MarkAsNotified();

		void OnSynchrobookConflictResolved();

		void OnUpdateChecked();

		void OnUserWasNotified();

		void OnUserWasNotNotified();

		void MarkAsUpdated();

		void MakeNotDefault();

		void SetDefault();

		void UpdateEbookConnection(long ebookRemoteId);

		/// <summary>
		/// UpdateDefault takes the target state as a flag, whereas SetDefault and MakeNotDefault
		/// each fix one state.
		/// </summary>
		void UpdateDefault(bool isDefault);

		void OnSynchrobookRequireNotification();

		void OnSynchrobookConflict();
	}
}
