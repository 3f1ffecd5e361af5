/*
 * Book state for a bookId: downloaded, downloading, a downloading percentage, a download error
 * flag and a playback cover width, all set-only and nullable; recentlyOpened is the only field
 * that can be read.
 */
using Newtonsoft.Json;

namespace Ralmetra.Catalogue;

internal interface IReceiveBookInfoData
{
    [JsonProperty("bookId")]
    long? BookId { set; }

    [JsonProperty("downloaded")]
    bool? Downloaded { set; }

    [JsonProperty("downloading")]
    bool? Downloading { set; }

    [JsonProperty("downloadingPercentage")]
    int? DownloadingPercentage { set; }

    [JsonProperty("downloadingError")]
    bool? DownloadingError { set; }

    [JsonProperty("playbackCoverWidth")]
    int? PlaybackCoverWidth { set; }

    [JsonProperty("recentlyOpened")]
    bool? RecentlyOpened { get; }
}
