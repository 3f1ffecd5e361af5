namespace Ralmetra.Kindle.Sync.Mobi;

/// <summary>
/// Utility for reading headers from Mobi
/// </summary>
public interface IMobiHeaderReader
{
    /// <summary>
    /// Read Mobi header from provided stream
    /// </summary>
    MobiHeader Read(Stream stream);
}
