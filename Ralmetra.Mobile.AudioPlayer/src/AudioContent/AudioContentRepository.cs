/*
 * Reads and writes audio-content rows through an injected ISqliteRepository, looking them up by
 * audio id, by ebook, or as an ebook's default audio. New rows are built from version info and
 * then read back. Changing the default also clears the flag on the ebook's previous default.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ralmetra.Mobile.AudioPlayer.TableOfContent;
using Ralmetra.Mobile.Common.Publication;
using SQLite;

namespace Ralmetra.Mobile.AudioPlayer.AudioContent
{
    public class AudioContentRepository : IAudioContentRepository
    {
        private readonly ISqliteRepository _repository;

        public AudioContentRepository(ISqliteRepository repository)
        {
            _repository = repository;
        }

        public void InsertAudioContent(AudioContentDto dto)
        {
            _repository.Insert(dto);
        }

        public void UpdateAudioContent(AudioContentDto dto)
        {
            _repository.Update(dto);
        }

        public AudioContentDto GetAudioContentDto(long audioId)
        {
            // AsEnumerable loads the whole table and filters it in memory; the result is the first
            // row with this AudioId, or null.
            return _repository.Get(connection => connection.Table<AudioContentDto>().AsEnumerable().FirstOrDefault(x => x.AudioId == audioId));
        }

        public AudioContentDto GetDefaultAudioContentForEbook(long ebookId)
        {
            // Uses the same in-memory scan, and is null when the ebook has no default yet.
            return _repository.Get(connection => connection.Table<AudioContentDto>().AsEnumerable().FirstOrDefault(x => x.EbookId == ebookId && x.IsDefault));
        }

        public IEnumerable<AudioContentDto> GetAllAudioForEbook(long ebookId)
        {
            // ToList materializes the rows before the result leaves Get.
            return _repository.Get(connection => connection.Table<AudioContentDto>().Where(x => x.EbookId == ebookId).ToList());
        }

        public void Clear()
        {
            _repository.Clear<AudioContentDto>();
        }

        /// <summary>
        /// Sets the flags on the passed instance itself and returns that same instance.
        /// </summary>
        public AudioContentDto MakeAudioContentDefault(AudioContentDto audio, bool isManulUpdate = false)
        {
            if (audio == null)
            {
                throw new ArgumentNullException("audio");
            }
            // Audio without an ebook has no default to compete with, so nothing is written.
            if (!audio.EbookId.HasValue)
            {
                return audio;
            }

            var all = new List<AudioContentDto>();

            var currentDefaultAudio = audio;
            currentDefaultAudio.IsDefault = true;
            currentDefaultAudio.UserWasNotified = true;
            currentDefaultAudio.ForceManualUpdate = isManulUpdate;
            all.Add(currentDefaultAudio);

            var previousDefaultAudio = GetDefaultAudioContentForEbook(audio.EbookId.Value);

            // When the stored default is already this audio, nothing is written.
            if (previousDefaultAudio != null && previousDefaultAudio.AudioId == audio.AudioId)
            {
                return audio;
            }

            // Example: ebook 7 defaults to audio 3, and setting audio 5 saves audio 5 as default
            // and audio 3 as not default in one UpdateAll call.
            if (previousDefaultAudio != null)
            {
                previousDefaultAudio.IsDefault = false;
                all.Add(previousDefaultAudio);
            }

            _repository.UpdateAll(all);
            return audio;
        }

        public AudioContentDto CreateAudioContentFromVersion(IVersionInfo audio, IVersionInfo ebook = null)
        {
            var toInsert = new AudioContentDto();
            // An explicit ebook wins; otherwise the linked ebook is used only when
            // LinkedEbookVersionId is set, and otherwise EbookId stays null.
            if (ebook == null)
            {
                if (audio.LinkedEbookVersionId.HasValue)
                {
                    toInsert.EbookId = audio.LinkedEbook.DocumentId;
                }
            }
            else
            {
                toInsert.EbookId = ebook.DocumentId;
            }
            toInsert.AudioId = audio.DocumentId;
            toInsert.LectorName = audio.AudioVoiceName;
            toInsert.IsArtificial = audio.IsArtificialVoice;
            toInsert.NeedsGeneration = false;
            toInsert.IsUnlimited = audio.IsUnlimited;
            toInsert.Version = audio.Version;
            // New rows start as not default; MakeAudioContentDefault must be called to promote
            // one.
            toInsert.IsDefault = false;
            toInsert.LastUpdateCheckDateTime = DateTime.UtcNow;
            toInsert.UserWasNotified = true;
            toInsert.ForceManualUpdate = false;

            InsertAudioContent(toInsert);

            // The row is read back by AudioId to get the stored row with its generated Id. The
            // last matching row read is the one just inserted.
            return _repository.Get(connection => connection.Table<AudioContentDto>().AsEnumerable().LastOrDefault(x => x.AudioId == audio.DocumentId));
        }
    }
}
