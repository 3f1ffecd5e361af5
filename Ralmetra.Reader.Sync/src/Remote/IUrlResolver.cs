/*
 * Maps a start and end of a range to the URI used to download it.
 */
using System;

namespace Ralmetra.Reader.Sync.Remote
{
    interface IUrlResolver
    {
        Uri GetUriForDownload (long rangeStart, long rangeEnd);
    }
}
