/*
 * Turns an audiobook's table of contents into stored AudioChapter records, and can remove them
 * all. StoreAudioItems walks the TOC once inside a single transaction. For each chapter it sets a
 * running start offset in seconds and a local file path from the injected file service. It then
 * writes the summed duration back to the publication. Clear deletes every AudioChapter in the
 * Realm.
 */
using System;
using System.Collections.Generic;
using Optional;
using Ralmetra.Core.Audio;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Mobile.Db.Audio.Models;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Publications;
using Ralmetra.Mobile.Db.Publications.Models;
using Realms;

namespace Ralmetra.Mobile.Db.Audio
{
    internal class AudioChapterRepository : WriteRepository<IAudioChapter, AudioChapter>, IAudioChapterRepository
    {
        private readonly IPublicationFileService _fileService;

        public AudioChapterRepository(Realm realm, IPublicationFileService fileService) : base(realm)
        {
            _fileService = fileService;
        }

        public void StoreAudioItems(IAudiobook audiobook, IEnumerable<AudioTocItem> audioToc, bool useIndex = false)
        {
            if (audiobook == null)
            {
                throw new ArgumentNullException(nameof(audiobook));
            }

            if (audioToc == null)
            {
                throw new ArgumentNullException(nameof(audioToc));
            }

            // The cast requires every IAudiobook passed here to be a Publication; any other
            // implementation throws InvalidCastException before anything is written.
            var publication = (Publication)audiobook;

            // All chapters and the publication total are written in one transaction, and Write
            // joins a transaction that is already open instead of nesting.
            Write(() =>
            {
                var index = 0;
                var offset = 0;
                foreach (var tocItem in audioToc)
                {
                    // With useIndex, the caller's TOC items are changed: each Mp3Index is
                    // overwritten with its zero-based position, so FileIndex becomes 0, 1, 2 and
                    // so on.
                    if (useIndex)
                    {
                        tocItem.Mp3Index = index;
                    }

                    var chapter = new AudioChapter
                    {
                        PublicationValue = publication,
                        FileIndex = tocItem.Mp3Index,
                        IsDownloaded = false,
                        DownloadProgress = 0,
                        TotalSeconds = (int) tocItem.Duration.TotalSeconds,
                        Offset = offset,
                        Title = tocItem.Title,
                        Size = tocItem.Size
                    };

                    // Offsets add up whole seconds after truncation: durations of 90.7 s and 60.2
                    // s give offsets 0 and 90 and a publication total of 150.
                    offset += chapter.TotalSeconds;
                    // The path is computed after the other fields are set, because the file
                    // service receives the chapter itself.
                    chapter.LocalFilePath = _fileService.GetPathForAudioFile(audiobook, chapter);

                    Realm.Add(chapter);

                    index += 1;
                }

                publication.TotalSeconds = offset;
            });
        }

        public void Clear()
        {
            Write(() => { Realm.RemoveAll<AudioChapter>(); });
        }
    }
}
