/*
 * Data access for AudioTocDto rows. Each operation is delegated to ISqliteRepository, and each
 * lookup goes through its query delegate, so the LINQ query is built and materialized in one call.
 */
using System.Collections.Generic;
using System.Linq;

namespace Ralmetra.Mobile.AudioPlayer.TableOfContent
{
    public class AudioTocRepository : IAudioTocRepository
    {
        private readonly ISqliteRepository _repository;

        public AudioTocRepository(ISqliteRepository repository)
        {
            _repository = repository;
        }

        public void InsertToc(AudioTocDto dto)
        {
            _repository.Insert(dto);
        }

        public void UpdateToc(AudioTocDto dto)
        {
            _repository.Update(dto);
        }
        
        public List<AudioTocDto> GetTocsForAudioBookId(long audioBookId)
        {
            // ToList inside the delegate makes the rows load while the repository holds its lock.
            return _repository.Get(connection => connection.Table<AudioTocDto>()
               .Where(x => x.AudioBookId == audioBookId)
               .ToList());
        }

        public IEnumerable<AudioTocDto> GetNotDownloadedTocs(long audioBookId)
        {
            return _repository.Get(connection => connection.Table<AudioTocDto>()
                 .Where(x => x.AudioBookId == audioBookId && x.IsDownloaded == false)
                 .ToList());
        }

        public AudioTocDto GetAudioToc(long audioId, int fileIndex)
        {
            return _repository.Get(connection => connection.Table<AudioTocDto>()
               .FirstOrDefault(x => x.AudioBookId == audioId && x.FileIndex == fileIndex));
        }

        public void Clear()
        {
            // Deletes every table-of-contents row, for all books.
            _repository.Clear<AudioTocDto>();
        }

        public void UpdateTocProgress(AudioTocDto dto)
        {
            // Reloads the stored row by Id and copies only the progress and the downloaded flag,
            // so other fields of the passed dto are ignored. An unknown Id does nothing.
            var toc = _repository.Get(connection => connection.Table<AudioTocDto>().FirstOrDefault(x => x.Id == dto.Id));
            if (toc == null)
                return;
            toc.DownloadProgress = dto.DownloadProgress;
            toc.IsDownloaded = dto.IsDownloaded;
            _repository.Update(toc);
        }
    }
}
