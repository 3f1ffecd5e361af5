/*
 * Clears downloaded audio for every audiobook the version repository reports as trashed. For each
 * book, every table-of-contents entry has its download state reset in the TOC repository, and the
 * matching file is deleted from storage if present. Errors are logged as warnings, not thrown. A
 * failure inside one book is caught in RemoveAudioConent, so the loop moves on to the next book. A
 * failure while fetching the trashed list ends the whole run.
 */
using System;
using Ralmetra.Core.AudioPlayer.Services;
using Ralmetra.Mobile.AudioPlayer.AudioContent;
using Ralmetra.Mobile.AudioPlayer.TableOfContent;
using Ralmetra.Mobile.Common.Publication;
using Ralmetra.Mobile.IoC;
using Daltevan.DownloadManager;

namespace Ralmetra.Mobile.AudioPlayer
{
    public class AudioUpdateService : IAudioUpdateService
    {
        private readonly IVersionInfoRepository _repository;
        private readonly IAudioTocRepository _tocRepository;
        private readonly IStorageManager _storageManager;
        private readonly IAudioFileProvider _audioFileProvider;
        private readonly ILogService _logService;

        /// <summary>
        /// Uses the runtime type name, so a subclass logs under its own name.
        /// </summary>
        private string Tag
        {
            get { return GetType().Name; }
        }

        public AudioUpdateService(IContainer container)
        {
            _repository = container.Resolve<IVersionInfoRepository>();
            _tocRepository = container.Resolve<IAudioTocRepository>();
            _storageManager = container.Resolve<IStorageManager>();
            _audioFileProvider = container.Resolve<IAudioFileProvider>();
            _logService = container.Resolve<ILogService>();
        }

        public void DeleteAudioFilesForTrashedEbooks()
        {
            try
            {
                foreach (var audiobook in _repository.GetAllTrashedAudiobooks())
                {
                    RemoveAudioConent(audiobook);
                }
            }
            catch (Exception ex)
            {
                _logService.Warning(Tag, string.Format("DeleteAudioFilesForTrashedEbooks exception:{0}", ex));
            }
        }

        private void RemoveAudioConent(IVersionInfo audiobook)
        {
            try
            {
                foreach(var audioTocDto in _tocRepository.GetTocsForAudioBookId(audiobook.DocumentId))
                {
                    // The entry is marked not downloaded and saved before its file is touched. If
                    // deletion then throws, this record already reads as not downloaded, and the
                    // book's remaining entries are skipped.
                    audioTocDto.DownloadProgress = 0;
                    audioTocDto.IsDownloaded = false;
                    _tocRepository.UpdateToc(audioTocDto);
                    var filePath = _audioFileProvider.GetPathForAudioFile(audiobook, audioTocDto);
                    // Entries whose file was never downloaded are only reset; the delete runs only
                    // when the file exists.
                    if (_storageManager.FileExists(filePath))
                    {
                        _storageManager.DeleteFile(filePath);
                    }
                }
            }
            catch (Exception ex)
            {
                _logService.Warning(Tag, string.Format("RemoveAudioConent exception:{0}", ex));
            }
        }
    }
}
