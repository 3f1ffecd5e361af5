/*
 * Contract for storing an audiobook's chapters. It joins generic read, write and Realm access with
 * bulk storing of chapters from an audio table of contents, plus a full clear.
 */
using System.Collections.Generic;
using Ralmetra.Core.Audio;
using Ralmetra.Mobile.Db.Audio.Models;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Publications.Models;
namespace Ralmetra.Mobile.Db.Audio
{
	public interface IAudioChapterRepository : IWriteRepository<IAudioChapter>, IRealmRepository, IReadRepository<IAudioChapter>
	{
		void StoreAudioItems(IAudiobook audiobook, IEnumerable<AudioTocItem> audioToc, bool useIndex = false);

		void Clear();
	}
}
