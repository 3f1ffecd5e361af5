/*
 * Prepares each test with a fresh DryIoc-backed container. It holds strict Moq mocks of the
 * publication meta, realm factory, native dialog, native navigation, publication rating, car
 * availability and onboarding services. The mocks are registered through factory lambdas first,
 * and the app's IoC configuration is applied to the container only afterwards.
 */
using System.Reactive.Linq;
using Ralmetra.Car;
using Ralmetra.Controls.OnBoarding;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Dialogs;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.IoC.DryIoc;
using Ralmetra.Mobile.UI;
using Ralmetra.Publication;
using Moq;
using NUnit.Framework;

namespace Ralmetra.Tests.Handlers;

[TestFixture]
public class AudioEndedHandlerTests
{
    /// <summary>
    /// One provider instance is shared by all tests in the fixture, and SetUp calls Init on it at
    /// the start of each run.
    /// </summary>
    private readonly IScheduleProvider _schedule = ImmediateScheduleProvider.Instance;
    private Mock<IPublicationMetaService> _metaService;
    private Mock<IRealmFactory> _realmFactory;
    private Mock<INativeDialogService> _nativeDialogService;
    private Mock<INativeNavigationService> _nativeNavigationService;
    private Mock<IPublicationRatingService> _publicationRatingService;
    private Mock<ICarAvailabilityService> _carAvailabilityService;
    private Mock<IOnBoardingService> _onBoardingService;
    private IContainer _container;
    
    [SetUp]
    public void SetUp()
    {
        _schedule.Init();
        
        // arrange
        _container = new DryIocAdapter();

        _metaService = new Mock<IPublicationMetaService>(MockBehavior.Strict).SetupAllProperties();
        _realmFactory = new Mock<IRealmFactory>(MockBehavior.Strict).SetupAllProperties();
        _nativeDialogService = new Mock<INativeDialogService>(MockBehavior.Strict).SetupAllProperties();
        _nativeNavigationService = new Mock<INativeNavigationService>(MockBehavior.Strict).SetupAllProperties();
        _publicationRatingService = new Mock<IPublicationRatingService>(MockBehavior.Strict).SetupAllProperties();
        _carAvailabilityService = new Mock<ICarAvailabilityService>(MockBehavior.Strict).SetupAllProperties();
        // Unlike the other mocks, the onboarding mock gets no SetupAllProperties. Under
        // MockBehavior.Strict, even reading one of its properties throws unless a test sets it up.
        _onBoardingService = new Mock<IOnBoardingService>(MockBehavior.Strict);
            
        // Each lambda reads the mock field when it runs, not when it is registered. A resolve
        // therefore returns the object of whatever mock the field holds at that moment, and
        // because SetUp assigns new mocks on every run, each test sees its own.
        _container.RegisterType(() => _metaService.Object);
        _container.RegisterType(() => _realmFactory.Object);
        _container.RegisterType(() => _nativeDialogService.Object);
        _container.RegisterType(() => _nativeNavigationService.Object);
        _container.RegisterType(() => _publicationRatingService.Object);
        _container.RegisterType(() => _carAvailabilityService.Object);
        _container.RegisterType(() => _onBoardingService.Object);
            
        IoCContainer.ConfigureContainer(_container);
    }
}
