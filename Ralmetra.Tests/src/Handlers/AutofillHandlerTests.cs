/*
 * Checks that a constructed AutofillHandler calls Commit on the autofill manager exactly once when
 * the app-login-successful event is published. The manager is a strict mock registered in a DryIoc
 * container after the app's IoC configuration.
 */
using System.Reactive.Linq;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Events.SignIn;
using Ralmetra.Handlers;
using Moq;
using NUnit.Framework;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.IoC.DryIoc;
using Ralmetra.Mobile.UI;

namespace Ralmetra.Tests.Handlers;

    [TestFixture]
    public class AutofillHandlerTests
    {
        private readonly IScheduleProvider _schedule = ImmediateScheduleProvider.Instance;
        private IContainer _container;
        private Mock<IAutofillManager> _autofillManager;
        
        [SetUp]
        public void Setup()
        {
            _schedule.Init();

            _autofillManager = new Mock<IAutofillManager>(MockBehavior.Strict);
            _container = new DryIocAdapter();
            IoCContainer.ConfigureContainer(_container);
            _container.RegisterType(() => _autofillManager.Object);
        }
        
        [Test]
        public void Constructor_InvokesCommit_WhenAppLoginSuccessfulEventOccured()
        {
            // arrange
            var sut = new AutofillHandler();
            // The strict mock would throw on Commit without this setup. It is added after
            // construction, which only works if the handler calls Commit on the event and not
            // while being built.
            _autofillManager.Setup(am => am.Commit());
            
            // act
            AppLoginEvents.AppLoginSuccessful.Publish();
            
            // assert
            _autofillManager.Verify(am => am.Commit(), Times.Once);
            
            // cleanup
            sut.Dispose();
        }
    }
