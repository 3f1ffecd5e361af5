/*
 * AudioNotReadyService subclass for tests that replaces each overridden hook with a callback the
 * test supplies, so a test can see which not-ready condition the base class reported. The
 * constructor hands the container to the base and throws ArgumentNullException for any null
 * callback. As a result, each hook can call its callback without a null check.
 */
using System;
using Ralmetra.Car;
using Ralmetra.Mobile.IoC;

namespace Ralmetra.Tests.Car
{
    public class TestAudioNotReadyService : AudioNotReadyService
    {
        /// <summary>
        /// Five callbacks, one for each overridden hook, fixed at construction and never replaced.
        /// </summary>
        private readonly Action _onNetworkDisconnected;
        private readonly Action _onDownloadOnGsmNotAllowed;
        private readonly Action _onLicenseExpired;
        private readonly Action _onChapterDownloading;
        private readonly Action _onDownloadFinished;

        public TestAudioNotReadyService(IContainer container,
            Action onNetworkDisconnected,
            Action onDownloadOnGsmNotAllowed,
            Action onLicenseExpired,
            Action onChapterDownloading,
            Action onDownloadFinished) : base(container)
        {
            _onNetworkDisconnected = onNetworkDisconnected ?? throw new ArgumentNullException(nameof(onNetworkDisconnected));
            _onDownloadOnGsmNotAllowed = onDownloadOnGsmNotAllowed ?? throw new ArgumentNullException(nameof(onDownloadOnGsmNotAllowed));
            _onLicenseExpired = onLicenseExpired ?? throw new ArgumentNullException(nameof(onLicenseExpired));
            _onChapterDownloading = onChapterDownloading ?? throw new ArgumentNullException(nameof(onChapterDownloading));
            _onDownloadFinished = onDownloadFinished ?? throw new ArgumentNullException(nameof(onDownloadFinished));
        }

        /// <summary>
        /// fileIndex is dropped here and in the next two hooks, so the callbacks only learn that
        /// the hook fired, not for which file.
        /// </summary>
        protected override void OnNetworkDisconnected(int fileIndex)
        {
            _onNetworkDisconnected();
        }

        protected override void OnDownloadOnGsmNotAllowed(int fileIndex)
        {
            _onDownloadOnGsmNotAllowed();
        }

        protected override void OnLicenseExpired(int fileIndex)
        {
            _onLicenseExpired();
        }

        protected override void OnChapterDownloading()
        {
            _onChapterDownloading();
        }

        protected override void OnDownloadFinished()
        {
            _onDownloadFinished();
        }
    }
}
