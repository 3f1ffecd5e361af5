/*
 * Maps publications, their content files, covers, audio chapters and audio maps to paths under a
 * configured document folder and a temp folder, and checks, measures and deletes files there. Both
 * folder settings are read from ISettingsReader on first use, and relative values are resolved
 * against the current working directory. A publication's FileName names its directory, and its
 * files are joined onto that path. Content, audio and temp-file deletions return an Option
 * carrying the exception or only log it. Directory deletion lets IO errors escape. The temp folder
 * holds scratch files, sample covers and per-remote-id covers, while each audiobook's map is
 * copied into the document folder from a temp file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reactive;
using System.Threading.Tasks;
using Ralmetra.Core.Audio;
using Ralmetra.Core.AudioPlayer.Model;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Mobile.Common;
using Ralmetra.Mobile.Common.Data;
using Ralmetra.Mobile.Common.Events;
using Ralmetra.Mobile.Db.Audio.Models;
using Ralmetra.Mobile.Db.Publications.Models;
using Ralmetra.Mobile.Db.Settings;
using Ralmetra.Mobile.Db.Settings.Models;
using Optional;
using Optional.Collections;
using Optional.Unsafe;

namespace Ralmetra.Mobile.Db.Publications
{
    public class PublicationFileService : IPublicationFileService
    {
        /// <summary>
        /// Each instance reads the setting once, on the first DocumentFolder access, and keeps that
        /// value for the rest of its life.
        /// </summary>
        private readonly Lazy<string> _documentFolderInit = new Lazy<string>(() =>
        {
            var config = IoC.IoCContainer.Instance.Resolve<ISettingsReader>();
            return config.GetSettings(c => c.DocumentFolder);
        });

        /// <summary>
        /// Creates the temp folder the first time it is read. The setting is returned as
        /// configured, which may be relative, so callers needing an absolute path go through
        /// FullTempPath.
        /// </summary>
        private readonly Lazy<string> _tempFolderInit = new Lazy<string>(() =>
        {
            var settingsReader = IoC.IoCContainer.Instance.Resolve<ISettingsReader>();
            var tempPath = settingsReader.GetSettings(c => c.TempFolder);
            var folder = Path.IsPathRooted(tempPath) ? tempPath : Path.Combine(Directory.GetCurrentDirectory(), tempPath);
            if (!Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }
            return tempPath;
        });

        protected string DocumentFolder => _documentFolderInit.Value;

        private string TempFolder => _tempFolderInit.Value;

        protected const string AudioDir = "Audio";
        /// <summary>
        /// {0} takes the audiobook's FileName, so "abc" gives "abc/audio.map", relative to the
        /// document folder.
        /// </summary>
        private const string AudioMapTemplate = "{0}/audio.map";

        /// <summary>
        /// A file that is already gone counts as success. Any failure, including the
        /// ArgumentNullException for a null chapter, is returned as None carrying the exception
        /// instead of being thrown.
        /// </summary>
        public Option<Unit, Exception> DeleteAudioFile(IAudioChapter audioChapter)
        {
            try
            {
                var path = GetAbsolutePathForAudioFile(audioChapter);
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
                return Option.Some<Unit, Exception>(Unit.Default);
            }
            catch (Exception e)
            {
                return Option.None<Unit, Exception>(e);
            }
        }

        public bool IsAudioMappingStored(IAudiobook audiobook)
        {
            return File.Exists(MappingFilePath(audiobook));
        }

        /// <summary>
        /// Directory.CreateDirectory does nothing when the directory already exists, so calling
        /// this again is harmless.
        /// </summary>
        public virtual void CreatePublicationDirectory(string directoryName)
        {
            if (directoryName == null)
            {
                throw new ArgumentNullException(nameof(directoryName));
            }

            var path = GetPathToPublicationDirectory(directoryName);
            this.LogDebug($"{nameof(CreatePublicationDirectory)} path={path}");
            Directory.CreateDirectory(path);
        }

        /// <summary>
        /// Uses the first content entry of type Ebook. If there is none, the result is None with a
        /// "missing epub file" exception. The returned path is not checked against the disk.
        /// </summary>
        public Option<string, Exception> GetEpubAbsolutePath(IEbook ebook)
        {
            Option<string> fileNameOpt =
                    ebook.ContentList
                         .FirstOrNone(x => x.ContentType == ContentType.Ebook)
                         .Map(x => x.FileName);

            if (!fileNameOpt.HasValue)
            {
                return Option.None<string, Exception>(new Exception("missing epub file"));
            }

            var fileName = fileNameOpt.ValueOrFailure();

            return GetFileAbsolutePath(ebook, fileName).Some<string, Exception>();
        }

        public string GetCoverAbsolutePath(IPublication publication)
        {
            return GetFileAbsolutePath(publication, Consts.DefaultCoverFileName);
        }

        public string GetPlaybackCoverAbsolutePath(IPublication publication)
        {
            return GetFileAbsolutePath(publication, Consts.DefaultPlaybackCoverFileName);
        }

        /// <summary>
        /// A failed delete is only logged, so callers cannot tell whether the cover is gone.
        /// </summary>
        public void DeleteCover(IPublication publication)
        {
            var cover = GetCoverAbsolutePath(publication);

            if (File.Exists(cover))
            {
                try
                {
                    File.Delete(cover);
                }
                catch (Exception e)
                {
                    this.LogWarning("unable to delete cover file", e);
                }
            }
        }

        public string GetFileAbsolutePath(IPublication publication, string fileName)
        {
            return Path.Combine(GetPathToPublicationDirectory(publication.FileName), fileName);
        }

        /// <summary>
        /// A relative DocumentFolder is resolved against the current working directory on every
        /// call. For example, "Docs" with working directory "/app" and dirName "abc" gives
        /// "/app/Docs/abc". A rooted dirName replaces the whole prefix, as Path.Combine does.
        /// </summary>
        protected string GetPathToPublicationDirectory(string dirName)
        {
            return Path.Combine(
                !Path.IsPathRooted(DocumentFolder)
                    ? Path.Combine(Directory.GetCurrentDirectory(), DocumentFolder)
                    : DocumentFolder,
                dirName);
        }

        public bool CoverFileExists(IPublication publication)
        {
            var path = GetCoverAbsolutePath(publication);
            return File.Exists(path);
        }

        public bool PlaybackCoverFileExists(IPublication publication)
        {
            var path = GetPlaybackCoverAbsolutePath(publication);
            return File.Exists(path);
        }

        public string GetContentAbsolutePath(IPublication publication, IPublicationContent content)
        {
            return GetFileAbsolutePath(publication, content.FileName);
        }

        /// <summary>
        /// Same contract as DeleteAudioFile: a missing file is success, and errors come back as
        /// None carrying the exception.
        /// </summary>
        public Option<Unit, Exception> DeleteContentFile(IPublicationContent content)
        {
            try
            {
                var path = GetContentAbsolutePath(content.Publication, content);
                if (File.Exists(path))
                {
                    File.Delete(path);
                }

                return Option.Some<Unit, Exception>(Unit.Default);
            }
            catch (Exception e)
            {
                return Option.None<Unit, Exception>(e);
            }
        }

        /// <summary>
        /// The chapter file is named by its FileIndex with no extension, so FileName "abc" and
        /// index 3 give "&lt;documents&gt;/abc/Audio/3". It is virtual so subclasses can change the
        /// layout.
        /// </summary>
        public virtual string GetPathForAudioFile(IAudiobook audiobook, IAudioChapter audioChapter)
        {
            if (audiobook == null)
            {
                throw new ArgumentNullException(nameof(audiobook));
            }

            if (audioChapter == null)
            {
                throw new ArgumentNullException(nameof(audioChapter));
            }

            return Path.Combine(
                GetPathToPublicationDirectory(audiobook.FileName),
                AudioDir,
                (audioChapter.FileIndex).ToString());
        }

        /// <summary>
        /// Returns the path stored on the chapter as it is; it is not rebuilt from
        /// GetPathForAudioFile.
        /// </summary>
        public virtual string GetAbsolutePathForAudioFile(IAudioChapter audioChapter)
        {
            if (audioChapter == null)
            {
                throw new ArgumentNullException(nameof(audioChapter));
            }

            return audioChapter.LocalFilePath;
        }

        public void DeleteDirectory(IPublication publication)
        {
            DeleteDirectory(publication.FileName);
        }

        /// <summary>
        /// Recursive delete with no existence check, so a missing directory raises
        /// DirectoryNotFoundException; RemovePublicationFiles is the tolerant variant.
        /// </summary>
        public void DeleteDirectory(string directory)
        {
            Directory.Delete(GetPathToPublicationDirectory(directory), true);
        }

        public bool CheckFileExists(string filePath)
        {
            return File.Exists(filePath);
        }

        /// <summary>
        /// The base version always answers false once the argument is non-null; subclasses may
        /// override it.
        /// </summary>
        public virtual bool HasTemporaryDataOnly(IAudioChapter audioChapter)
        {
            if (audioChapter == null)
            {
                throw new ArgumentNullException(nameof(audioChapter));
            }
            return false;
        }

        /// <summary>
        /// If no epub content entry exists, the exception from GetEpubAbsolutePath is passed
        /// through unchanged and no event is raised. If the path exists but the file is absent, or
        /// the check throws, EbookFileMissing is published with the ebook's LocalId before None is
        /// returned.
        /// </summary>
        public Option<Unit, Exception> CheckEpubIsAccessible(IEbook ebook)
        {
            return GetEpubAbsolutePath(ebook).Match(path =>
        {
            try
            {
                if (File.Exists(path))
                {
                    var _ = new FileInfo(path);
                    return Option.Some<Unit, Exception>(Unit.Default);
                }
                DomainEvents.EbookFileMissing.Publish(ebook.LocalId);
                return Option.None<Unit, Exception>(new FileNotFoundException("file not found", path));
            }
            catch (Exception exception)
            {
                DomainEvents.EbookFileMissing.Publish(ebook.LocalId);
                return Option.None<Unit, Exception>(exception);
            }
        }, Option.None<Unit, Exception>);
        }

        /// <summary>
        /// Counts the bytes currently on disk for the named file, or 0 when it does not exist.
        /// CreatePublicationContent uses this to decide whether content is fully downloaded.
        /// </summary>
        public int GetDownloadedBytes(IPublication publication, string fileName)
        {
            var filePath = GetFileAbsolutePath(publication, fileName);
            return FileSize(filePath);
        }

        public int GetDownloadedBytes(IPublicationContent content)
        {
            return GetDownloadedBytes(content.Publication, content.FileName);
        }

        public int GetDownloadedBytes(IAudioChapter audioChapter)
        {
            var filePath = GetAbsolutePathForAudioFile(audioChapter);
            return FileSize(filePath);
        }

        private int FileSize(string pathToFile)
        {
            return (int) (File.Exists(pathToFile) ? new FileInfo(pathToFile).Length : 0);
        }

        /// <summary>
        /// Does nothing when the directory is absent, unlike DeleteDirectory.
        /// </summary>
        public void RemovePublicationFiles(string publicationDirName)
        {
            if (publicationDirName == null)
            {
                throw new ArgumentNullException(nameof(publicationDirName));
            }

            var publicationDir = GetPathToPublicationDirectory(publicationDirName);

            if (Directory.Exists(publicationDir))
            {
                Directory.Delete(publicationDir, true);
            }
        }

        /// <summary>
        /// Deletes every top-level file in the publication directory except files ending in .epub,
        /// .zip or the item-icon extension, and the file named "idx". Subdirectories such as Audio
        /// are not touched. Any exception, including a missing directory, is logged and stops the
        /// remaining deletions, because Array.ForEach does not continue past a throw.
        /// </summary>
        public void CleanTrashFromDirectory(IPublication publication)
        {
            try
            {
                var dirInfo = new DirectoryInfo(GetPathToPublicationDirectory(publication.FileName));
                Array.ForEach(dirInfo.GetFiles(), delegate(FileInfo fi)
                {
                    if (fi.Exists)
                        if (fi.Extension != ".epub" && fi.Extension != Consts.DefaultItemIconExtension &&
                            fi.Extension != ".zip" && fi.Name != "idx")
                        {
                            this.LogDebug($"removing {fi.FullName}");
                            fi.Delete();
                        }
                });
            }
            catch (Exception e)
            {
                this.LogWarning("failed to remove epub markers", e);
            }
        }

        /// <summary>
        /// Joined directly onto DocumentFolder as configured, without the working-directory
        /// resolution in GetPathToPublicationDirectory; FileName "abc" gives
        /// "&lt;DocumentFolder&gt;/abc/audio.map".
        /// </summary>
        private string MappingFilePath(IAudiobook audiobook)
        {
            var pathToDir = string.Format(AudioMapTemplate, audiobook.FileName);
            return Path.Combine(DocumentFolder, pathToDir);
        }

        /// <summary>
        /// Creates the temp folder if it is missing on each call, but not the file itself; it
        /// returns the absolute path.
        /// </summary>
        public string GetPathToTempFile(string fileName)
        {
            if (fileName == null)
            {
                throw new ArgumentNullException(nameof(fileName));
            }

            if (!Directory.Exists(FullTempPath))
            {
                Directory.CreateDirectory(FullTempPath);
            }

            return Path.Combine(FullTempPath, fileName);
        }

        /// <summary>
        /// Resolved on every read, so a relative temp setting follows the current working directory
        /// at that moment.
        /// </summary>
        private string FullTempPath
        {
            get
            {
                var tempFolder = TempFolder;
                return !Path.IsPathRooted(tempFolder)
                    ? Path.Combine(Directory.GetCurrentDirectory(), tempFolder)
                    : tempFolder;
            }
        }

        /// <summary>
        /// Throws if the file already exists. Otherwise it creates an empty file, closes the handle
        /// at once and returns the absolute path.
        /// </summary>
        public string CreateTempFile(string fileName)
        {
            var relativePath = GetPathToTempFile(fileName);
            var fullPath = GetPathToTempFile(fileName);
            if (File.Exists(fullPath))
            {
                throw new Exception("File exists");
            }
            File.Create(fullPath).Dispose();
            return relativePath;
        }

        /// <summary>
        /// Nothing happens when the temp mapping file is absent, and the temp file is left in place
        /// after copying.
        /// </summary>
        public void StoreAudioMapping(IAudiobook audiobook, string pathToTempMapping)
        {
            if (File.Exists(pathToTempMapping))
            {
                // The map is opened with write access and OpenOrCreate, which does not truncate,
                // so the stream is cut to the end of the copied data.
                OpenAudioMapping(audiobook, true).Using(output =>
                {
                    using (var pathToTempMappingStream = File.OpenRead(pathToTempMapping))
                    {
                        pathToTempMappingStream.CopyTo(output);
                    }
                    output.SetLength(output.Position);
                });
            }
        }

        /// <summary>
        /// In read mode the result is None when the map file does not exist. In write mode the
        /// parent directory is created if needed and the file is opened or created. A failure while
        /// creating the directory is reported and gives None, but exceptions from File.Open
        /// propagate. The caller owns the returned stream and must dispose it, and FileShare.Read
        /// lets other readers open the map meanwhile.
        /// </summary>
        protected Option<Stream> OpenAudioMapping(IAudiobook audiobook, bool allowWrite)
        {
            var mapPath = MappingFilePath(audiobook);

            if (mapPath == null)
            {
                return Option.None<Stream>();
            }

            if (string.IsNullOrEmpty(mapPath) && !allowWrite)
            {
                return Option.None<Stream>();
            }

            if (!File.Exists(mapPath) && !allowWrite)
            {
                return Option.None<Stream>();
            }

            try
            {
                Option<string> dir = Path.GetDirectoryName(mapPath).SomeNotNull();
                dir.MatchSome(dirPath =>
                {
                    if (!Directory.Exists(dirPath))
                    {
                        Directory.CreateDirectory(dirPath);
                    }
                });
            }
            catch (Exception e)
            {
                this.LogReport(e, "Unable to create directory for audio mapping");
                return Option.None<Stream>();
            }

            return File.Open(mapPath, FileMode.OpenOrCreate, allowWrite ? FileAccess.ReadWrite : FileAccess.Read, FileShare.Read).Some<Stream>();
        }

        /// <summary>
        /// Throws if the file already exists. The returned open stream belongs to the caller, who
        /// must dispose it.
        /// </summary>
        public virtual FileStream CreateTempFileStream(string fileName)
        {
            if (fileName == null)
            {
                throw new ArgumentNullException(nameof(fileName));
            }

            var filePath = GetPathToTempFile(fileName);

            if (File.Exists(filePath))
            {
                throw new Exception("File exists");
            }

            return File.Create(filePath);
        }

        /// <summary>
        /// A missing file is ignored, and delete failures are only logged.
        /// </summary>
        public void RemoveTempFile(string fileName)
        {
            if (fileName == null)
            {
                throw new ArgumentNullException(nameof(fileName));
            }

            var filePath = GetPathToTempFile(fileName);

            try
            {
                if (File.Exists(filePath))
                {
                    File.Delete(filePath);
                }
            }
            catch (Exception e)
            {
                this.LogWarning($"Unable to remove temp file {fileName}", e);
            }
        }

        /// <summary>
        /// Checks the map exists, then opens it read-only. The stream is not disposed here; it is
        /// wrapped in a BufferedStream and handed to the returned OptimizedAudioMeta.
        /// </summary>
        public Option<OptimizedAudioMeta> OpenAudioMapping(IAudiobook audiobook)
        {
            if (!IsAudioMappingStored(audiobook))
            {
                return Option.None<OptimizedAudioMeta>();
            }

            Option<Stream> streamOption = OpenAudioMapping(audiobook, false);
            return streamOption.Map(mapping => new OptimizedAudioMeta(new BufferedStream(mapping)));
        }

        public void DeleteAudioMapping(IAudiobook audio)
        {
            var mapPath = MappingFilePath(audio);

            try
            {
                if (File.Exists(mapPath))
                {
                    File.Delete(mapPath);
                }
            }
            catch (Exception e)
            {
                this.LogWarning($"Unable to remove temp file {mapPath}", e);
            }
        }

        /// <summary>
        /// Sample covers live in the temp folder, not in a publication directory.
        /// </summary>
        public bool CoverFileExists(IAudioSampleModel sample)
        {
            if (sample == null)
            {
                throw new ArgumentNullException(nameof(sample));
            }

            var path = GetCoverAbsolutePath(sample);

            return File.Exists(path);
        }

        public string GetCoverAbsolutePath(IAudioSampleModel sample)
        {
            return GetPathToTempFile(GetCoverFileName(sample));
        }

        /// <summary>
        /// Uses width 0, so its name differs from the small cover, which GetSmallCoverFileName
        /// builds with SampleSmallCoverSize.
        /// </summary>
        public string GetCoverFileName(IAudioSampleModel sample)
        {
            return SampleCoverFileName(sample.CoverUri, 0);
        }

        /// <summary>
        /// Runs on the thread pool and removes temp files whose last access time is earlier than
        /// date. LastAccessTime is local time, so date should be local too. A file that cannot be
        /// deleted is written to the console and skipped.
        /// </summary>
        public async Task RemoveTempFilesNotUsedSince(DateTime date)
        {
            await Task.Run(() =>
            {
                Directory.EnumerateFiles(
                    FullTempPath).ForEach(file =>
                    {
                        var fi = new FileInfo(Path.Combine(FullTempPath, file));
                        if (fi.LastAccessTime < date)
                            try
                            {
                                File.Delete(file);
                            }
                            catch (Exception exception)
                            {
                                Console.WriteLine(exception);
                            }
                    });
            });
        }

        public bool CoverTempFileExists(long remoteId)
        {
            return File.Exists(GetTempCoverAbsolutePath(remoteId));
        }

        public string GetTempCoverAbsolutePath(long remoteId)
        {
            return GetPathToTempFile(GetTempCoverFileName(remoteId));
        }

        /// <summary>
        /// Temp covers are keyed by remote id through TempCoverFileNameFormat, so they exist before
        /// any publication directory does.
        /// </summary>
        public string GetTempCoverFileName(long remoteId)
        {
            return string.Format(Consts.TempCoverFileNameFormat, remoteId);
        }

        public string GetSmallCoverFileName(Uri uri)
        {
            return SampleCoverFileName(uri, Consts.SampleSmallCoverSize);
        }

        /// <summary>
        /// Returns Some only when the small cover file already exists in the temp folder.
        /// </summary>
        public Option<string> GetPathToSmallCover(IAudioSampleModel sample)
        {
            if (sample == null)
            {
                throw new ArgumentNullException(nameof(sample));
            }

            string fileName = GetSmallCoverFileName(sample.CoverUri);

            return GetPathToTempFile(fileName).SomeWhen(File.Exists);
        }

        /// <summary>
        /// Shared naming for sample covers: the URI's last segment is replaced with the
        /// width-formatted cover name, and the last two segments are joined with "_" to give a flat
        /// file name.
        /// </summary>
        private static string SampleCoverFileName(Uri uri, int width)
        {
            return uri
                .ReplaceLastSegment(string.Format(Consts.SampleCoverFileNameFormat, width))
                .JoinLastSegments(2, "_");
        }
    }
}
