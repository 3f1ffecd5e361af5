/*
 * Verifies that MarginListViewModel lists margin choices from 1 to 10. SetUp builds an empty
 * DryIoc container and opens a Realm instance on a FakeRealmConfig for each test, and TearDown
 * closes both.
 */
using System.Linq;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Settings;
using Ralmetra.Mobile.Db.Settings.Models;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.IoC.DryIoc;
using Ralmetra.Mobile.Tests.Utils;
using Ralmetra.ReaderSettings;
using Ralmetra.ReaderSettings.Margin;
using Moq;
using NUnit.Framework;
using Realms;

namespace Ralmetra.Tests.ReaderSettings
{
    [TestFixture]
    public class MarginListViewModelTests
    {
        private IContainer _container;
        private Realm _realm;
        private FakeRealmConfig _fakeRealmConfig;
        private Mock<IReaderSettings> _readerSettings;
        private Mock<IRealmFactory> _realmFactory;
        private Mock<ISettingsRepository> _settingsRepository;
        private const double DefaultMarginsValue = 5;

        [SetUp]
        public void SetUp()
        {
            _container = new DryIocAdapter();
            _fakeRealmConfig = new FakeRealmConfig();
            _realm = Realm.GetInstance(_fakeRealmConfig.RealmConfiguration);
            _readerSettings = new Mock<IReaderSettings>();
        }

        [TearDown]
        public void TearDown()
        {
            // The Realm instance is disposed before the fake configuration it was opened with.
            _realm.Dispose();
            _fakeRealmConfig.Dispose();
        }

        [Test]
        public void Items_Returns10ElementsFrom1To10()
        {
            _readerSettings.SetupGet(x => x.Margins).Returns(DefaultMarginsValue);

            var viewModel = new MarginListViewModel(_container, _readerSettings.Object);

            var marginsValues = viewModel.Items.Select(x => x.Value);

            // With a current margin of 5, the items must still be exactly 1 through 10 in
            // ascending order. Enumerable.Range(1, 10) yields 1..10, cast to double to match the
            // item Value.
            CollectionAssert.AreEqual(Enumerable.Range(1, 10).Select(x => (double)x), marginsValues);
        }
    }
}
