using System;
using Newtonsoft.Json;

namespace Ralmetra.Kindle.Common.Db
{
    /// <summary>Progress of the last check for a newer program version and of its download.</summary>
    public sealed class UpdateState
    {
        public DateTime? UpdateCheckedDate { get; set; }
        public bool InProgress { get; set; }
        public bool NoUpdate { get; set; }
        public long DownloadedBytes { get; set; }
        public long TotalBytes { get; set; }
        public double Percent { get; set; }
        public string DownloadedVersionString { get; set; }

        [JsonIgnore]
        public Version DownloadedVersion => Version.TryParse(DownloadedVersionString, out var version) ? version : null;

        public void Reset()
        {
            InProgress = false;
            NoUpdate = false;
            DownloadedBytes = 0;
            TotalBytes = 0;
            Percent = 0;
        }
    }
}
