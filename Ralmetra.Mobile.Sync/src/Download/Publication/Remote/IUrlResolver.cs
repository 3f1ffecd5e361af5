/*
 * Builds the download URI for a range given by its start and end values.
 */
using System;

namespace Ralmetra.Mobile.Sync.Download.Publication.Remote;

public interface IUrlResolver
{
    Uri GetUriForDownload(long rangeStart, long rangeEnd);
}
