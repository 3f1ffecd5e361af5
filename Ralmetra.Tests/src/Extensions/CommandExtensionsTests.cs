/*
 * Checks that the haptic-feedback command helper tolerates a null command and a null parameter.
 * Each test builds a fresh DryIoc container holding a mock haptic service, hands it to
 * IoCContainer before running, and disposes it afterwards.
 */
using Ralmetra.Extensions;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.IoC.DryIoc;
using Ralmetra.Mobile.Platform;
using Moq;
using NUnit.Framework;
using System.Windows.Input;

namespace Ralmetra.Tests.Extensions
{
    [TestFixture]
    public class CommandExtensionsTests
    {
        /// <summary>
        /// Fields are set to null! only to satisfy nullability; SetUp assigns each before every
        /// test.
        /// </summary>
        private Mock<ICommand> _command = null!;
        private Mock<IHapticFeedbackService> _hapticFeedbackService = null!;
        private DryIocAdapter _container = null!;

        [SetUp]
        public void SetUp()
        {
            _command = new Mock<ICommand>();
            _hapticFeedbackService = new Mock<IHapticFeedbackService>();
            _container = new DryIocAdapter();
            // Registered as a constant, so resolving IHapticFeedbackService yields this mock.
            _container.RegisterConstant(_hapticFeedbackService.Object);
            // Runs after registration, so IoCContainer receives a container that already holds the
            // mock.
            IoCContainer.ConfigureContainer(_container);
        }

        /// <summary>
        /// Disposes the per-test container created in SetUp.
        /// </summary>
        [TearDown]
        public void TearDown() =>
            _container.Dispose();

        /// <summary>
        /// Both the command and its parameter are null here, and the helper must tolerate that
        /// rather than throw.
        /// </summary>
        [Test]
        public void ExecuteWithLongPress_GivenNull_DoesNotThrow() =>
            Assert.DoesNotThrow(() => CommandExtensions.ExecuteWithHapticFeedback(null!, null));
    }
}
