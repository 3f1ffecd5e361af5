/*
 * Describes one cover image to fetch: its cover kind, publication id, source address, target file
 * name and priority. Items are built by the Playback factory or the internal constructor and
 * cannot change afterwards. They compare by value on kind, publication, source and priority.
 */
using System;
using Daltevan.DownloadManager;

namespace Ralmetra.Mobile.Sync.Download.Cover;

public class CoverDownloadItem : IPriorityDownloadItem<int>
{
    private readonly CoverType _coverType;
    private const int HashFactor = 397;
    
    /// <summary>
    /// Always creates a playback cover; miniature items need the internal constructor.
    /// </summary>
    public static CoverDownloadItem Playback(Guid publicationId, Uri sourceUrl, string destinationFileName, int priority = 0)
        => new(CoverType.PlaybackCover, publicationId, sourceUrl, destinationFileName, priority);
    
    internal CoverDownloadItem(CoverType coverType, Guid publicationId, Uri sourceUrl, string destinationFileName, int priority = 0)
    {
        _coverType = coverType;
        PublicationId = publicationId;
        SourceUri = sourceUrl;
        DestinationFileName = destinationFileName;
        Priority = priority;
    }
    
    /// <summary>
    /// Built on each read; for example "cover.jpg" gives "cover.jpg.part".
    /// </summary>
    public string TempDestinationFileName => DestinationFileName + ".part";
    public string DestinationFileName { get; }
    public Guid PublicationId { get; }
    public Uri SourceUri { get; }

    public int Priority { get; }

    public bool IsMiniature => _coverType == CoverType.Miniature;
    public bool IsPlaybackCover => _coverType == CoverType.PlaybackCover;

    public object Clone() => new CoverDownloadItem(_coverType, PublicationId, SourceUri, DestinationFileName, Priority);
    
    /// <summary>
    /// DestinationFileName is not compared, so items that differ only in target file count as
    /// equal.
    /// </summary>
    protected bool Equals(CoverDownloadItem other)
    {
        return _coverType == other._coverType && 
               PublicationId.Equals(other.PublicationId) && 
               Equals(SourceUri, other.SourceUri) && 
               Priority == other.Priority;
    }

    public override bool Equals(object obj)
    {
        if (ReferenceEquals(null, obj)) return false;
        if (ReferenceEquals(this, obj)) return true;
        // The exact runtime type must match, so a subclass instance never equals a base instance.
        if (obj.GetType() != GetType()) return false;
        return Equals((CoverDownloadItem)obj);
    }

    /// <summary>
    /// Multiplies and XORs the same four fields that Equals compares, so equal items get equal
    /// hashes; a null SourceUri adds 0.
    /// </summary>
    public override int GetHashCode() => 
        (((int)_coverType * HashFactor ^ 
          PublicationId.GetHashCode()) * HashFactor ^ 
         (SourceUri != null ? SourceUri.GetHashCode() : 0)) * HashFactor ^ 
        Priority;

    /// <summary>
    /// The static object.Equals returns true for two nulls and false for one null, and otherwise
    /// calls the override.
    /// </summary>
    public static bool operator ==(CoverDownloadItem x, CoverDownloadItem y) => Equals(x, y);
    public static bool operator !=(CoverDownloadItem x, CoverDownloadItem y) => !(x == y);

    public override string ToString() => $"{nameof(DestinationFileName)}: {DestinationFileName}, {nameof(SourceUri)}: {SourceUri}";
}
