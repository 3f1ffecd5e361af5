/*
 * Tests for FiltersChipModelFactory. Before each test, Setup builds a fresh DryIoc adapter and
 * registers FilterChipModel for IFilterChipModel along with a mocked settings writer. It then
 * installs that adapter as the global IoC container, so the factory can resolve chip models from
 * it. The tests check three things: building for Filters after None yields no chips, each active
 * filter kind yields its expected chips plus one chip with no kind, and repeating an argument
 * returns the same enumerable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ralmetra.Mobile.Common.Data;
using Ralmetra.Shelf.Filters;
using Ralmetra.Mobile.Db.Settings;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.IoC.DryIoc;
using Moq;
using NUnit.Framework;

namespace Ralmetra.Tests.Shelf.Filters
{
    [TestFixture]
    public class FilterChipModelFactoryTests
    {
        private DryIocAdapter _container = null!;
        private Mock<ISettingsWriter> _settingWriter = null!;

        [SetUp]
        public void Setup()
        {
            // A new mock and container per test keep registrations from one test out of the next.
            _settingWriter = new Mock<ISettingsWriter>();

            _container = new DryIocAdapter();
            _container.RegisterType<IFilterChipModel, FilterChipModel>();
            _container.RegisterConstant(_settingWriter.Object);

            IoCContainer.ConfigureContainer(_container);
        }

        [Test]
        public void BuildChipModels_ReturnsNoChip_ActiveFiltersAreDefault()
        {
            var sut = new FiltersChipModelFactory();
            // The asserted call is the second one on the same instance, made after a call with
            // None.
            sut.BuildChipModels(ShelfFilterKind.None);

            var result = sut.BuildChipModels(ShelfFilterKind.Filters);

            Assert.IsTrue(result.ToList().IsEmpty());
        }

        [TestCase(ShelfFilterKind.None, new[] { ShelfFilterKind.None }, true)]
        [TestCase(ShelfFilterKind.Reading, new[] { ShelfFilterKind.Reading }, true)]
        [TestCase(ShelfFilterKind.FavoriteBooks, new[] { ShelfFilterKind.FavoriteBooks }, true)]
        [TestCase(ShelfFilterKind.FinishedBooks, new[] { ShelfFilterKind.None, ShelfFilterKind.FavoriteBooks }, true)]
        [TestCase(ShelfFilterKind.FinishedFields, new[] { ShelfFilterKind.Reading, ShelfFilterKind.FavoriteBooks }, true)]
        [TestCase(ShelfFilterKind.Documents, new[] { ShelfFilterKind.FavoriteBooks }, true)]
        public void BuildChipModels_ReturnChipModels_ActiveFiltersAreNotDefault(ShelfFilterKind activeFilter,
            ShelfFilterKind[] chips, bool emptyChip)
        {
            // Expected count is chips plus one kind-less chip, so FinishedBooks with two kinds
            // expects 2 + 1 = 3 chips.
            List<IFilterChipModel> result = new FiltersChipModelFactory().BuildChipModels(activeFilter).ToList();

            Assert.AreEqual(chips.Length + (emptyChip ? 1 : 0), result.Count);

            foreach (var chipModel in result)
            {
                // A chip whose FilterKind is none is the empty chip and passes only when emptyChip
                // is true; any other chip's kind must be among the expected kinds.
                Optional.Option<ShelfFilterKind> kindOption = chipModel.FilterKind;

                kindOption.Match(
                    some: kind => Assert.IsTrue(chips.Contains(kind)),
                    none: () => Assert.IsTrue(emptyChip));
            }
        }

        [Test]
        public void BuildChipModels_ReturnsSameListObject_ForRequestWithSameArgument()
        {
            var sut = new FiltersChipModelFactory();
            IEnumerable<IFilterChipModel> firstChipModels = sut.BuildChipModels(ShelfFilterKind.None);

            IEnumerable<IFilterChipModel> secondChipModels = sut.BuildChipModels(ShelfFilterKind.None);

            // If the returned type does not override Equals, this compares references, so an equal
            // but separate copy would fail.
            Assert.IsTrue(firstChipModels.Equals(secondChipModels));
        }
    }
}
