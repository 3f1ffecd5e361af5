/*
 * Holds the newer release's version and download address, read from JSON.
 */
using System;

namespace Ralmetra.Kindle.Update
{
    public class UpdateInfo
    {
        public Version version { get; set; }
        public string url { get; set; }
    }
}
