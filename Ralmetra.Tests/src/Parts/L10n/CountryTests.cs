using System.Reactive.Linq;
using Ralmetra.Mobile.Common.Bookshelves;
using Ralmetra.Mobile.Dialogs;
using Ralmetra.Mobile.I18n;
using Ralmetra.Mobile.IoC.DryIoc;

namespace Ralmetra.Tests.Parts.L10n
{
    public class CountryTests
    {
        private class Resolver : CountrySettingsResolver
        {
            public Resolver(Mobile.IoC.IContainer container) : base(container) { }

            protected override IObservable<Country> ShowCountryChooseView() => Observable.Return(Country.Germany);
        }

        private Mock<IBookShelfService> _shelf;
        private Mock<IDialogService> _dialogs;
        private Mock<ICountrySettingsService> _settings;
        private Resolver _resolver;

        [SetUp]
        public void SetUp()
        {
            var container = new DryIocAdapter();
            var locator = new Mock<ICountryLocator>();
            locator.Setup(l => l.DetectCountry()).Returns(Observable.Return(Country.Unknown));
            _shelf = new Mock<IBookShelfService>();
            _dialogs = new Mock<IDialogService>();
            _settings = new Mock<ICountrySettingsService>();
            _settings.Setup(s => s.ResolveCountrySettings(Country.Germany)).ReturnsAsync(new CountrySettings("de.server", "DE"));
            container.RegisterConstant(locator.Object);
            container.RegisterConstant(_shelf.Object);
            container.RegisterConstant(_dialogs.Object);
            container.RegisterConstant(_settings.Object);
            container.RegisterConstant(new Mock<ICountryChooseDialogService>().Object);
            _resolver = new Resolver(container);
        }

        [Test]
        public void UndetectedCountryIsChosenByUserAndResolvedToItsServer()
        {
            var settings = _resolver.Resolve("PL").Timeout(TimeSpan.FromSeconds(5)).FirstAsync().Wait();

            Assert.That(settings, Is.EqualTo(new CountrySettings("de.server", "DE")));
        }

        [Test]
        public void DecliningFragmentRemovalKeepsCountryAndFragments()
        {
            _shelf.SetupGet(s => s.HasDownloadedFragments).Returns(true);
            _dialogs.Setup(d => d.ShowMessageDialog(It.IsAny<string>(), It.IsAny<string>(), It.IsAny<string>(), null))
                .Returns(Observable.Return(DialogResult.Negative));

            var settings = _resolver.Resolve("PL").Timeout(TimeSpan.FromSeconds(5)).FirstAsync().Wait();

            Assert.That(settings, Is.SameAs(CountrySettings.EmptySettings));
            _shelf.Verify(s => s.RemoveAllFragments(), Times.Never);
        }

        [Test]
        public void DecliningFragmentRemovalAtLoginGivesEmptySettings()
        {
            _settings.Setup(s => s.ResolveCountrySettingsByUser("jan", "secret")).ReturnsAsync(new CountrySettings("de.server", "DE"));
            _shelf.SetupGet(s => s.HasDownloadedFragments).Returns(true);
            _dialogs.Setup(d => d.ShowMessageDialog(It.IsAny<string>(), It.IsAny<string>(), It.IsAny<string>(), null))
                .Returns(Observable.Return(DialogResult.Negative));

            var settings = _resolver.ResolveByUser("PL", "jan", "secret").Timeout(TimeSpan.FromSeconds(5)).FirstAsync().Wait();

            Assert.That(settings, Is.SameAs(CountrySettings.EmptySettings));
            _shelf.Verify(s => s.RemoveAllFragments(), Times.Never);
        }

        [Test]
        public void ChangeCountryCommandEmitsOnlyAChosenCountry()
        {
            var viewModel = new ChangeCountryViewModel();
            var chosen = new List<Country>();
            viewModel.ChooseCountryStream.Subscribe(chosen.Add);

            viewModel.ChangeCountryCommand.Execute(null);
            viewModel.SelectedCountry = Country.Poland;
            viewModel.ChangeCountryCommand.Execute(null);

            Assert.That(chosen, Is.EqualTo(new[] { Country.Poland }));
        }
    }
}
