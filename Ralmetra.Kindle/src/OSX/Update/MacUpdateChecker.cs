/*
 * Configures the shared update checker for macOS with an empty check link and the installer
 * package name.
 */
using System;
using Ralmetra.Kindle.Update;

namespace Ralmetra.Kindle.OSX.Update
{
    internal class MacUpdateChecker : UpdateChecker
    {
        protected string InstallExecArgs = "-store -pkg \"{0}\" -target /";

        protected override string UpdateCheckLink => string.Empty;

        protected override string InstallerPackName => "Ralmetra dla Kindle.pkg";

        protected override bool IsMac => true;

        /// <summary>
        /// Starting an update always throws NotSupportedException on this platform.
        /// </summary>
        public override void StartUpdate()
        {
            throw new NotSupportedException();
        }
    }
}
