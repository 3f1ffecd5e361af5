/*
 * Helpers for audio downloads: checking that a downloaded file opens, decrypting it when a
 * publication key is present, and enqueuing an audio item with a priority.
 */
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Core.Utils.Encryption;
using Ralmetra.Mobile.Db.Publications.Models;
using Ralmetra.Mobile.Sync.Download.Publication.Audio;

namespace Ralmetra.Mobile.Sync.Extensions;

public static class DownloadManagerExtensions
{
    private const int BufferSize = 4096;
    private const string Tag = nameof(DownloadManagerExtensions);

    /// <summary>
    /// Returns true once the file opens, through a DecryptingStream when there is a key or
    /// File.OpenRead when there is none. Nothing is read from the file. Any exception, a missing
    /// file included, is logged and turns into false.
    /// </summary>
    public static bool TryOpenFile(this Optional.Option<IPublicationKey> keyOrNone, string filePath)
    {
        if (filePath is null)
        {
            throw new ArgumentNullException(nameof(filePath));
        }

        try
        {
            return keyOrNone.Match(
                key =>
                {
                    using var stream = new DecryptingStream(key.Key, BufferSize);
                    stream.open(filePath);
                    return true;
                },
                () =>
                {
                    using (File.OpenRead(filePath))
                    {
                        return true;
                    }
                });
        }
        catch (Exception ex)
        {
            Tag.LogWarning("TryOpenFile unable to open audio file: " + ex.Message);
            return false;
        }
    }

    public static void Enqueue(this Daltevan.DownloadManager.IDownloadManager<AudioFileDownloadItem> manager,
                               AudioFileDownloadItem item,
                               int priority)
    {
        if (manager is null)
        {
            throw new ArgumentNullException(nameof(manager));
        }

        if (item is null)
        {
            throw new ArgumentNullException(nameof(item));
        }

        // The manager receives the item returned by AudioFileDownloadItem.Create for the given
        // item and priority.
        manager.Enqueue(AudioFileDownloadItem.Create(item, priority));
    }
}
