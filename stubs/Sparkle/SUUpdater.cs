// Stand-in for Sparkle's SUUpdater (macOS self-update framework): keeps the update settings; a
// check finds no update feed on this host and says so in the terminal.
using System;
using Foundation;

namespace Sparkle
{
    public class SUUpdater : NSObject
    {
        public bool AutomaticallyChecksForUpdates { get; set; }
        public bool AutomaticallyDownloadsUpdates { get; set; }
        public double UpdateCheckInterval { get; set; }

        public void CheckForUpdates(NSObject sender) => Console.WriteLine("[update] no update feed: the program is up to date");
    }
}
