using System.IO;
using Ralmetra.Core.Audio;
using Ralmetra.Mobile.AudioPlayer.AudioContent;
using Ralmetra.Mobile.AudioPlayer.TableOfContent;
using Ralmetra.Mobile.Common.Publication;
using Config = Ralmetra.Reader.Db.Config;
using VersionInfo = Ralmetra.Reader.Db.Documents.VersionInfo;

namespace Ralmetra.Mobile.Shared
{
    /// <summary>
    /// Paths of an audiobook's files in the older app's document folder: each document has its
    /// own directory (its FileName), with the cover in it and the chapter files, named by their
    /// index, in its Audio subdirectory.
    /// </summary>
    public class AudioFileProvider : IAudioFileProvider
    {
        private const string AudioDir = "Audio";

        public string GetPathForAudioFile(IVersionInfo doc, AudioTocItem toc)
        {
            return GetPathForAudioFile(doc, toc.Mp3Index);
        }

        public string GetPathForAudioFile(IVersionInfo doc, AudioTocDto toc)
        {
            return GetPathForAudioFile(doc, toc.FileIndex);
        }

        public virtual string GetCoverPath(IVersionInfo doc)
        {
            return Path.Combine(Config.Instance.DocumentFolder, doc.FileName, VersionInfo.DEFAULT_ICON_FILE);
        }

        private static string GetPathForAudioFile(IVersionInfo doc, int index)
        {
            return Path.Combine(Config.Instance.DocumentFolder, doc.FileName, AudioDir, index.ToString());
        }
    }
}
