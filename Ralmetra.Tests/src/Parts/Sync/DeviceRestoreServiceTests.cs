using System.Reactive;
using System.Reactive.Linq;
using Ralmetra.Mobile.Common;
using Ralmetra.Mobile.Common.Settings;
using Ralmetra.Mobile.Common.Sync;

namespace Ralmetra.Tests.Parts.Sync
{
    /// <summary>
    /// The older app's device restore: of the device codes the server keeps for the account, the
    /// one the stored data was encrypted with brings the device back.
    /// </summary>
    public class DeviceRestoreServiceTests
    {
        private readonly Mock<IConfigWrapper> _config = new Mock<IConfigWrapper>();
        private readonly Mock<IDeviceRestoreClient> _client = new Mock<IDeviceRestoreClient>();
        private readonly Mock<IPublicationRestoreService> _publications = new Mock<IPublicationRestoreService>();

        private RestoreDeviceResult[] Restore() =>
            new DeviceRestoreService(_config.Object, _client.Object).TryRestoreDevice().ToArray().Wait();

        [Test]
        public void TheCodeTheDataDecryptsWithReEncryptsItAndIsSentAsTheOldCode()
        {
            _config.Setup(c => c.IsCryptOk()).Returns(false);
            _client.Setup(c => c.RetrieveDeviceCode()).Returns(Result.Success<IEnumerable<string>>(new[] { "old-1", "old-2" }));
            _config.Setup(c => c.CanCryptWithCode("old-2")).Returns(true);
            _config.Setup(c => c.GetPublicationRestoreService("old-2")).Returns(_publications.Object);
            _publications.Setup(p => p.RestorePublications()).Returns(Result.Success(Unit.Default));
            _config.Setup(c => c.RestoreDeviceId("old-2")).Returns(Result.Success(true));
            _client.Setup(c => c.ChangeDeviceCode("old-2")).Returns(Result.Success(Unit.Default));

            Assert.That(Restore(), Is.EqualTo(new[] { RestoreDeviceResult.RequireReEncryption, RestoreDeviceResult.ReEncryptionInProgress, RestoreDeviceResult.RestoreSuccess }));
            _client.Verify(c => c.ChangeDeviceCode("old-2"));
        }

        [Test]
        public void NothingIsDoneWhenTheDataDecryptsOrNoCodeFits()
        {
            _config.Setup(c => c.IsCryptOk()).Returns(true);
            Assert.That(Restore(), Is.EqualTo(new[] { RestoreDeviceResult.NoNeedToReEncrypt }));

            _config.Setup(c => c.IsCryptOk()).Returns(false);
            _client.Setup(c => c.RetrieveDeviceCode()).Returns(Result.Success<IEnumerable<string>>(new[] { "other" }));
            Assert.That(Restore(), Is.EqualTo(new[] { RestoreDeviceResult.RequireReEncryption, RestoreDeviceResult.NoValidCodeError }));

            _client.Setup(c => c.RetrieveDeviceCode()).Returns(Result.Error<IEnumerable<string>>(new System.Net.WebException("offline")));
            Assert.That(Restore(), Is.EqualTo(new[] { RestoreDeviceResult.RequireReEncryption, RestoreDeviceResult.NetworkError }));
            _client.Verify(c => c.ChangeDeviceCode(It.IsAny<string>()), Times.Never);
        }
    }
}
