/*
 * Outcome of a download attempt: a cancelled flag and the downloaded version.
 */
using System;

namespace Ralmetra.Kindle.Update
{
    public class UpdateResult
    {
        public bool IsCancelled { get; set; }
        public Version LoadedVersion { get; set; }

    }
}
