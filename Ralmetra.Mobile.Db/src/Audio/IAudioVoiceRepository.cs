/*
 * Contract for the voice records of audiobooks. On top of generic read and write access it adds
 * lookups by audiobook or ebook, creation from version data, clearing, and switching which voice
 * counts as default. Lookups that may find nothing return Option values instead of null.
 */
using System;
using System.Collections.Generic;
using Ralmetra.Mobile.Db.Audio.Models;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Publications.Models;
using Optional;
namespace Ralmetra.Mobile.Db.Audio
{
	public interface IAudioVoiceRepository : IWriteRepository<IAudioVoice>, IRealmRepository, IReadRepository<IAudioVoice>
	{
		/// <summary>
		/// ebookId and lastUpdateTime are Option values, so a voice can be created with no linked
		/// ebook or no known update time.
		/// </summary>
		IAudioVoice CreateAudioVoiceFromVersion(Guid audiobookId, Option<Guid> ebookId, Option<DateTimeOffset> lastUpdateTime);

		void Clear();

		void ClearVoicesForEbook(long ebookId);

		IEnumerable<IAudioVoice> AllAudioForEbook(long ebookId);

		void StoreVoice(IAudioVoice voice);

		Option<IAudioVoice> VoiceForAudio(IAudiobook audiobook);

		Option<IAudioVoice> DefaultVoiceForEbook(long ebookRemoteId);

		IAudioVoice CreateDefaultAudioContent(IAudiobook audiobook);

		Option<IAudioVoice> GetByAudioRemoteId(long audiobookRemoteId);

		Option<IAudioVoice> MakeAudioVoiceDefault(Guid audioVoiceId, bool isManualUpdate = false);

		Option<IAudioVoice> FindLectorForEbook(long ebookRemoteId);
	}
}
