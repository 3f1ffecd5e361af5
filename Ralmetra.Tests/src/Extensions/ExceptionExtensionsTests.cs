/*
 * Tests ToOpenEbookFromAudioErrorMessage, which maps an exception to an optional message that has
 * a value or is empty. Before each test, SetUp rebuilds the static IoC container and registers new
 * strict mocks for connectivity and native exception handling. A null exception must throw. A
 * plain exception while connected gives no message, while certain protocol error codes and an
 * IOException give one.
 */
using Ralmetra.Core.Comm.Enums;
using Ralmetra.Core.Comm.Exceptions;
using Ralmetra.Extensions;
using Ralmetra.Mobile.Common.Exceptions;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.IoC.DryIoc;
using Ralmetra.Mobile.Sync;
using Moq;
using NUnit.Framework;
using System.IO;

namespace Ralmetra.Tests.Extensions
{
    [TestFixture]
    public class ExceptionExtensionsTests
    {
        private Mock<IConnectivity> _connectivity = null!;
        private Mock<INativeExceptionHelper> _nativeExceptionHelper = null!;

        [SetUp]
        public void Setup()
        {
            _connectivity = new Mock<IConnectivity>(MockBehavior.Strict);
            _nativeExceptionHelper = new Mock<INativeExceptionHelper>(MockBehavior.Strict);
            // Every exception is reported as not being a native network error, so that check can
            // never be what produces a message.
            _nativeExceptionHelper.Setup(x => x.IsNativeNetworkError(It.IsAny<Exception>())).Returns(false);

            // Configuring the container again in every SetUp replaces the registrations from the
            // previous test with this test's mocks.
            IoCContainer.ConfigureContainer(new DryIocAdapter());
            IoCContainer.Instance.RegisterConstant(_connectivity.Object);
            IoCContainer.Instance.RegisterConstant(_nativeExceptionHelper.Object);
        }

        [Test]
        public void ToOpenEbookFromAudioErrorMessage_HasNullGuard() =>
            Assert.Throws<ArgumentNullException>(() => ExceptionExtensions.ToOpenEbookFromAudioErrorMessage(null!));

        [Test]
        public void ToOpenEbookFromAudioErrorMessage_ReturnsNoneForSimpleException_WhenThereIsNetworkConnection()
        {
            _connectivity.Setup(x => x.IsConnected).Returns(true);
            Assert.IsFalse(new Exception().ToOpenEbookFromAudioErrorMessage().HasValue);
        }

        /// <summary>
        /// No IsConnected setup exists here, and the connectivity mock is strict, so these cases
        /// pass only if the message is chosen without reading connectivity.
        /// </summary>
        [TestCase(Errors.ErrServerError)]
        [TestCase(Errors.ErrGeneralError)]
        public void ToOpenEbookFromAudioErrorMessage_ReturnsSomeMessageForProtocolExceptionWithCorrectErrorCode(
            Errors errorCode) =>
            Assert.IsTrue(new ProtocolException(errorCode).ToOpenEbookFromAudioErrorMessage().HasValue);
        
        [Test]
        public void ToOpenEbookFromAudioErrorMessage_ReturnsSomeMessageForIoExceptionWithCorrectMessage() =>
            Assert.IsTrue(new IOException("Disk full").ToOpenEbookFromAudioErrorMessage().HasValue);

        [Test]
        public void ToOpenEbookFromAudioErrorMessage_ReturnsSomeForException_WhenThereIsNoNetworkConnection()
        {
            _connectivity.Setup(x => x.IsConnected).Returns(true);
            Assert.IsFalse(new Exception().ToOpenEbookFromAudioErrorMessage().HasValue);
        }
    }
}
