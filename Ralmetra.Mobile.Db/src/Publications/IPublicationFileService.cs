/*
 * File-system contract for a publication's data on the device: per-publication directories,
 * content and EPUB paths, covers, audio chapter files, audio mapping files and temp files.
 * Operations that can fail return Option<..., Exception>, so the caller gets the error as a value
 * to inspect. StoreAudioMapping takes a path to an existing temp mapping file, which the temp-file
 * methods below can supply, and OpenAudioMapping reads the stored mapping back as an Option.
 */
using System;
using System.IO;
using System.Reactive;
using Ralmetra.Core.AudioPlayer.Model;
using Ralmetra.Core.Audio;
using Ralmetra.Mobile.Db.Audio.Models;
using Ralmetra.Mobile.Db.Models;
using Ralmetra.Mobile.Db.Publications.Models;
using Optional;

namespace Ralmetra.Mobile.Db.Publications
{
    public interface IPublicationFileService
    {
        bool IsAudioMappingStored(IAudiobook audiobook);
        void CreatePublicationDirectory(string directoryName);
        string GetFileAbsolutePath(IPublication publication, string fileName);
        string GetContentAbsolutePath(IPublication publication, IPublicationContent content);
        /// <summary>
        /// Some holds the absolute EPUB path; none carries the exception that explains why no path
        /// could be given.
        /// </summary>
        Option<string, Exception> GetEpubAbsolutePath(IEbook ebook);
        string GetCoverAbsolutePath(IPublication publication);
        bool CoverFileExists(IPublication publication);
        bool PlaybackCoverFileExists(IPublication publication);
        /// <summary>
        /// Downloaded byte counts are int, the same type as IPublicationContent.Size, so a count
        /// above int.MaxValue cannot be represented.
        /// </summary>
        int GetDownloadedBytes(IPublication publication, string fileName);
        int GetDownloadedBytes(IPublicationContent content);
        int GetDownloadedBytes(IAudioChapter audioChapter);
        void RemovePublicationFiles(string publicationDirectory);
        void CleanTrashFromDirectory(IPublication publication);
        /// <summary>
        /// Success is Some(Unit); on failure the none value carries the exception, so callers must
        /// check the result instead of relying on a throw.
        /// </summary>
        Option<Unit, Exception> DeleteAudioFile(IAudioChapter audioChapter);
        Option<Unit, Exception> DeleteContentFile(IPublicationContent content);
        /// <summary>
        /// Takes the audiobook as well as the chapter, while GetAbsolutePathForAudioFile works from
        /// the chapter alone.
        /// </summary>
        string GetPathForAudioFile(IAudiobook audiobook, IAudioChapter audioChapter);
        string GetAbsolutePathForAudioFile(IAudioChapter audioChapter);
        void DeleteDirectory(IPublication publication);
        /// <summary>
        /// Returns Some(Unit) when the EPUB can be reached, otherwise the exception describing the
        /// problem.
        /// </summary>
        Option<Unit, Exception> CheckEpubIsAccessible(IEbook ebook);
        FileStream CreateTempFileStream(string fileName);
        string GetPathToTempFile(string fileName);
        string CreateTempFile(string fileName);
        void StoreAudioMapping(IAudiobook audiobook, string pathToTempMapping);
        void RemoveTempFile(string fileName);
        /// <summary>
        /// None when no mapping can be produced for the audiobook.
        /// </summary>
        Option<OptimizedAudioMeta> OpenAudioMapping(IAudiobook audiobook);
        void DeleteAudioMapping(IAudiobook audio);
        bool CoverFileExists(IAudioSampleModel sample);
        string GetCoverAbsolutePath(IAudioSampleModel sample);
        string GetCoverFileName(IAudioSampleModel sample);
        /// <summary>
        /// Returns a Task, so the cleanup is finished only once the task completes.
        /// </summary>
        System.Threading.Tasks.Task RemoveTempFilesNotUsedSince(DateTime date);
        /// <summary>
        /// Derives a file name from a URI rather than from a model object.
        /// </summary>
        string GetSmallCoverFileName(Uri uri);
        /// <summary>
        /// Temp covers (titles not on the shelf) live in the temp folder, named by remote id.
        /// </summary>
        bool CoverTempFileExists(long remoteId);
        string GetTempCoverAbsolutePath(long remoteId);
        string GetTempCoverFileName(long remoteId);
        /// <summary>
        /// Option, so a sample without a small cover path yields none instead of an empty string.
        /// </summary>
        Option<string> GetPathToSmallCover(IAudioSampleModel sample);
        string GetPlaybackCoverAbsolutePath(IPublication publication);
        void DeleteCover(IPublication publication);
        void DeleteDirectory(string directory);
        bool CheckFileExists(string filePath);
        bool HasTemporaryDataOnly(IAudioChapter audioChapter);
    }
}
