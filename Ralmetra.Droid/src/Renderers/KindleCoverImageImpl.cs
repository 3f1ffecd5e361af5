using System;
using Android.Graphics;
using Android.Widget;
using Ralmetra.Kindle.Common.Data;

namespace Ralmetra.Droid.Renderers
{
    /// <summary>
    /// Draws a Kindle shelf cover's overlays on top of its ImageView after its own drawing: the fog
    /// of a cover below full opacity and, for a publication on the Kindle, the e-book mark in its
    /// downloaded colour. The cover overlays' drawing (CoverImageImpl) does the painting.
    /// </summary>
    internal class KindleCoverImageImpl : IDisposable
    {
        private readonly CoverImageImpl _coverImageImpl;
        private Func<KindleDevicePublicationStatus> _devicePublicationStatus = () => KindleDevicePublicationStatus.Unknown;

        public KindleCoverImageImpl(ImageView imageView)
        {
            _coverImageImpl = new CoverImageImpl(imageView)
            {
                IsEbookFormatIconVisible = () => IsOnDevice(_devicePublicationStatus()),
                IsEbookFormatDownloaded = () => true
            };
        }

        public Func<double> CoverOpacity
        {
            get => _coverImageImpl.CoverOpacity;
            set => _coverImageImpl.CoverOpacity = value;
        }

        public Func<KindleDevicePublicationStatus> DevicePublicationStatus
        {
            get => _devicePublicationStatus;
            set => _devicePublicationStatus = value ?? (() => KindleDevicePublicationStatus.Unknown);
        }

        public void AfterOnDraw(Canvas canvas) => _coverImageImpl.AfterOnDraw(canvas);

        public void RequestInvalidate() => _coverImageImpl.RequestInvalidate();

        public void Dispose() => _coverImageImpl.Dispose();

        private static bool IsOnDevice(KindleDevicePublicationStatus status) =>
            status is KindleDevicePublicationStatus.LoadedOnDevice or KindleDevicePublicationStatus.PublicationAtDevice;
    }
}
