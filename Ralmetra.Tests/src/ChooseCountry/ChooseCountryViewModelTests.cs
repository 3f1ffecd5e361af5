/*
 * Checks that every ChooseCountryViewModel constructor rejects null arguments. Before each test, a
 * DryIoc container holding mocked country and navigation services is installed as the global
 * IoCContainer.
 */
using Ralmetra.ChooseCountry;
using Ralmetra.Mobile.IoC.DryIoc;
using Ralmetra.Mobile.Sync;
using Ralmetra.Navigation;
using Ralmetra.Mobile.Tests.Utils;
using Moq;
using NUnit.Framework;
using IoCContainer = Ralmetra.Mobile.IoC.IoCContainer;

namespace Ralmetra.Tests.ChooseCountry;

[TestFixture]
public class ChooseCountryViewModelTests
{
    private DryIocAdapter _container = null!;
    private Mock<ICountryService> _countryService = null!;
    private Mock<IAppNavigationService> _appNavigationService = null!;

    [SetUp]
    public void Setup()
    {
        _countryService = new Mock<ICountryService>();
        
        _appNavigationService = new Mock<IAppNavigationService>();

        _container = new DryIocAdapter();
        _container.RegisterConstant(_appNavigationService.Object);
        // The country service is registered as a factory rather than a constant; the lambda hands
        // back the same mock object each time it runs.
        _container.RegisterType<ICountryService>(() => _countryService.Object);

        // Installed after the registrations above, so the container is already populated when
        // IoCContainer receives it.
        IoCContainer.ConfigureContainer(_container);
    }
    
    [Test]
    public void VerifyThatChooseCountryViewModelHasNullGuards()
    {
        NullGuardUtils.AssertNullGuardOnAllConstructors(typeof(ChooseCountryViewModel));
    }
}
