/*
 * Tests that CarEventsManager sends each incoming event to the matching handler.
 * TestCarEventsManager replaces the three protected handlers with callbacks that set local flags.
 * Each test stubs the login and register streams on a mocked IUserManager, calls Init, and in most
 * cases publishes one event. It then asserts that only the expected flag is set: UserLoggedOut and
 * CountryChanged lead to HandleLogOut, AppInitialized leads to HandleAppInitialized, and a value
 * on either result stream leads to HandleSignIn. The asserts run straight after publishing, so
 * these tests rely on the immediate scheduler handling events synchronously.
 */
using Ralmetra.Car;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Events;
using Ralmetra.Mobile.Common.Events;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.IoC.DryIoc;
using Ralmetra.Mobile.Sync;
using Ralmetra.Mobile.Sync.Errors;
using Moq;
using NUnit.Framework;
using Optional;
using System;
using System.Reactive.Linq;

namespace Ralmetra.Tests.Car
{
    [TestFixture]
    public class CarEventsManagerTests
    {
        private readonly IScheduleProvider _schedule = ImmediateScheduleProvider.Instance;

        private Mock<IUserManager> _userManager = null!;

        private IContainer _container = null!;

        [SetUp]
        public void SetUp()
        {
            _schedule.Init(true);
            // The mock is loose with property tracking, so each test still has to stub both result
            // streams, which would otherwise be null.
            _userManager = new Mock<IUserManager>(MockBehavior.Loose);
            _userManager.SetupAllProperties();
            _container = new DryIocAdapter();
            _container.RegisterConstant(_userManager.Object);
            // Installs the container holding the mocked user manager as the global IoC container
            // before any manager is built.
            IoCContainer.ConfigureContainer(_container);
        }

        [Test]
        public void HandleLogOut_ShouldBeCalled_WhenUserLoggedOutWasPublished()
        {
            bool wasHandleSignInCalled = false;
            bool wasHandleLogOutCalled = false;
            bool wasHandleAppInitializedCalled = false;

            // Both result streams are empty, so they complete without a value and can't set the
            // sign-in flag during Init.
            _userManager.Setup(x => x.LoginResultStream).Returns(Observable.Empty<Option<SignInData, SingInError>>());
            _userManager.Setup(x => x.RegisterResultStream).Returns(Observable.Empty<Option<SignInData, SingInError>>());

            // The manager is disposable, and using var disposes it when the test method exits.
            using var sut = new TestCarEventsManager(
                () => wasHandleSignInCalled = true,
                () => wasHandleLogOutCalled = true,
                () => wasHandleAppInitializedCalled = true);

            // Init is called before the event is published, so the published event comes after the
            // manager is set up.
            sut.Init();

            DomainEvents.UserLoggedOut.Publish();

            // All three flags are checked, so an event that reached more than one handler would
            // fail the test.
            Assert.IsTrue(wasHandleLogOutCalled);
            Assert.IsFalse(wasHandleSignInCalled);
            Assert.IsFalse(wasHandleAppInitializedCalled);
        }

        [Test]
        public void HandleLogOut_ShouldBeCalled_WhenCountryChangedWasPublished()
        {
            bool wasHandleSignInCalled = false;
            bool wasHandleLogOutCalled = false;
            bool wasHandleAppInitializedCalled = false;

            _userManager.Setup(x => x.LoginResultStream).Returns(Observable.Empty<Option<SignInData, SingInError>>());
            _userManager.Setup(x => x.RegisterResultStream).Returns(Observable.Empty<Option<SignInData, SingInError>>());

            using var sut = new TestCarEventsManager(
                () => wasHandleSignInCalled = true,
                () => wasHandleLogOutCalled = true,
                () => wasHandleAppInitializedCalled = true);

            sut.Init();

            // A country change is expected to go through the same log-out handler as an explicit
            // log-out.
            DomainEvents.CountryChanged.Publish();

            Assert.IsTrue(wasHandleLogOutCalled);
            Assert.IsFalse(wasHandleSignInCalled);
            Assert.IsFalse(wasHandleAppInitializedCalled);
        }

        [Test]
        public void HandleAppInitialized_ShouldBeCalled_WhenAppInitializedWasPublished()
        {
            bool wasHandleSignInCalled = false;
            bool wasHandleLogOutCalled = false;
            bool wasHandleAppInitializedCalled = false;

            _userManager.Setup(x => x.LoginResultStream).Returns(Observable.Empty<Option<SignInData, SingInError>>());
            _userManager.Setup(x => x.RegisterResultStream).Returns(Observable.Empty<Option<SignInData, SingInError>>());

            using var sut = new TestCarEventsManager(
                () => wasHandleSignInCalled = true,
                () => wasHandleLogOutCalled = true,
                () => wasHandleAppInitializedCalled = true);

            sut.Init();

            AppEvents.AppInitialized.Publish();

            Assert.IsFalse(wasHandleLogOutCalled);
            Assert.IsFalse(wasHandleSignInCalled);
            Assert.IsTrue(wasHandleAppInitializedCalled);
        }

        [Test]
        public void HandleSignIn_ShouldBeCalled_WhenEventOnLoginResultStreamWasPublished()
        {
            bool wasHandleSignInCalled = false;
            bool wasHandleLogOutCalled = false;
            bool wasHandleAppInitializedCalled = false;

            // Observable.Return emits one default Option and then completes. The value is never
            // inspected, so any emission is enough to count as a sign-in.
            _userManager.Setup(x => x.LoginResultStream).Returns(Observable.Return<Option<SignInData, SingInError>>(default));
            _userManager.Setup(x => x.RegisterResultStream).Returns(Observable.Empty<Option<SignInData, SingInError>>());

            using var sut = new TestCarEventsManager(
                () => wasHandleSignInCalled = true,
                () => wasHandleLogOutCalled = true,
                () => wasHandleAppInitializedCalled = true);

            // The test publishes nothing, because the single value is emitted during Init and the
            // flag is already set when Init returns.
            sut.Init();

            Assert.IsFalse(wasHandleLogOutCalled);
            Assert.IsTrue(wasHandleSignInCalled);
            Assert.IsFalse(wasHandleAppInitializedCalled);
        }

        [Test]
        public void HandleSignIn_ShouldBeCalled_WhenEventOnRegisterResultStreamWasPublished()
        {
            bool wasHandleSignInCalled = false;
            bool wasHandleLogOutCalled = false;
            bool wasHandleAppInitializedCalled = false;

            _userManager.Setup(x => x.LoginResultStream).Returns(Observable.Empty<Option<SignInData, SingInError>>());
            // Same as the login case, but the single value comes from the register stream, so
            // either stream alone must lead to sign-in.
            _userManager.Setup(x => x.RegisterResultStream).Returns(Observable.Return<Option<SignInData, SingInError>>(default));

            using var sut = new TestCarEventsManager(
                () => wasHandleSignInCalled = true,
                () => wasHandleLogOutCalled = true,
                () => wasHandleAppInitializedCalled = true);

            sut.Init();

            Assert.IsFalse(wasHandleLogOutCalled);
            Assert.IsTrue(wasHandleSignInCalled);
            Assert.IsFalse(wasHandleAppInitializedCalled);
        }

        /// <summary>
        /// Replaces the three protected handlers with injected callbacks, so a test can see which
        /// handler ran without any real car-side effects.
        /// </summary>
        private class TestCarEventsManager : CarEventsManager
        {
            private readonly Action _onSingIn;
            private readonly Action _onLogOut;
            private readonly Action _onAppInitialized;

            public TestCarEventsManager(Action onSingIn, Action onLogOut, Action onAppInitialized)
            {
                // A missing callback fails at construction, not later with a
                // NullReferenceException when a handler fires.
                _onSingIn = onSingIn ?? throw new ArgumentNullException(nameof(onSingIn));
                _onLogOut = onLogOut ?? throw new ArgumentNullException(nameof(onLogOut));
                _onAppInitialized = onAppInitialized ?? throw new ArgumentNullException(nameof(onAppInitialized));
            }

            protected override void HandleSignIn()
            {
                _onSingIn();
            }

            protected override void HandleLogOut()
            {
                _onLogOut();
            }

            protected override void HandleAppInitialized()
            {
                _onAppInitialized();
            }
        }
    }
}
