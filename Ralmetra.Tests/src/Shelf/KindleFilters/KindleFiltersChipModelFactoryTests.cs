/*
 * Tests KindleFiltersChipModelFactory against a real DryIoc container. Before each test, SetUp
 * installs that container through IoCContainer.ConfigureContainer, after registering the chip
 * model type and strict settings mocks in it. The factory is then built with no arguments. The
 * tests check three things: two builds with the same flags give equal results, Default flags give
 * no chips, and each mix of flags gives one chip per set flag plus one chip with no kind.
 */
using System.Linq;
using Ralmetra.Mobile.Common.Data;
using Ralmetra.Mobile.Db.Settings;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.IoC.DryIoc;
using Ralmetra.Shelf.KindleFilters;
using Moq;
using NUnit.Framework;
using Optional;

namespace Ralmetra.Tests.Shelf.KindleFilters
{
    [TestFixture]
    public class KindleFiltersChipModelFactoryTests
    {
        private DryIocAdapter _container;
        private Mock<ISettingsReader> _settingsReader;
        private Mock<ISettingsWriter> _settingWriter;

        [SetUp]
        public void Setup()
        {
            // Strict mocks throw on any member that has no Setup, and none are set up here, so any
            // settings read or write during chip building fails the test.
            _settingsReader = new Mock<ISettingsReader>(MockBehavior.Strict);
            _settingWriter = new Mock<ISettingsWriter>(MockBehavior.Strict);
           
            _container = new DryIocAdapter();
            // Maps the chip interface to its concrete type before the container is installed
            // below.
            _container.RegisterType<IKindleFilterChipModel, KindleFilterChipModel>();
            _container.RegisterConstant(_settingsReader.Object);
            _container.RegisterConstant(_settingWriter.Object);
                
            // SetUp runs before every test, so each test gets new mocks and a new container
            // installed.
            IoCContainer.ConfigureContainer(_container);
        }
        
        [Test]
        public void BuildChipModels_WhenCalledTwiceGivenTheSameFilters_ReturnsSameFilterChipList()
        {
            // Arrange
            var sut = new KindleFiltersChipModelFactory();
            
            // Act 
            var chipList1 = sut.BuildChipModels(KindleShelfFilterKind.HidePeriodical);
            // Equals compares the two results as objects, not element by element. The test passes
            // only if the result type counts them as equal, as it would if the same list came back
            // again.
            var chipList2 = sut.BuildChipModels(KindleShelfFilterKind.HidePeriodical);
            
            // Assert
            Assert.IsTrue(chipList1.Equals(chipList2));
        }
        
        /// <summary>
        /// A HidePeriodical build runs first, so the Default build that follows comes after a build
        /// with a non-default flag and must still give no chips.
        /// </summary>
        [Test]
        public void BuildChipModels_GivenDefaultKindleFilters_ReturnsEmptyFilterChipList()
        {
            // Arrange
            var sut = new KindleFiltersChipModelFactory();
            
            // Act 
            sut.BuildChipModels(KindleShelfFilterKind.HidePeriodical);
            
            // Assert
            Assert.That(sut.BuildChipModels(KindleShelfFilterKind.Default), Is.Empty);
        }

        /// <summary>
        /// Each case gives a flag value, the single flags expected as chips, and whether an extra
        /// chip with no kind is expected. With HidePeriodical | HideEbooks, for example, the count
        /// must be 2 + 1 = 3.
        /// </summary>
        [TestCase(KindleShelfFilterKind.HidePeriodical, new []{KindleShelfFilterKind.HidePeriodical}, true)]
        [TestCase(KindleShelfFilterKind.HideEbooks, new []{KindleShelfFilterKind.HideEbooks}, true)]
        [TestCase(KindleShelfFilterKind.HideAudiobooks, new []{KindleShelfFilterKind.HideAudiobooks}, true)]
        [TestCase(KindleShelfFilterKind.ShowOnlyPeriodical, new []{KindleShelfFilterKind.ShowOnlyPeriodical}, true)]
        [TestCase(KindleShelfFilterKind.HidePeriodical | KindleShelfFilterKind.HideEbooks, new []
        {
            KindleShelfFilterKind.HidePeriodical,
            KindleShelfFilterKind.HideEbooks
        }, true)]
        [TestCase(KindleShelfFilterKind.HidePeriodical | KindleShelfFilterKind.HideEbooks | KindleShelfFilterKind.HideAudiobooks, new []
        {
            KindleShelfFilterKind.HidePeriodical,
            KindleShelfFilterKind.HideEbooks,
            KindleShelfFilterKind.HideAudiobooks
        }, true)]
        public void BuildChipModels_GivenNonDefaultActiveFilters_ReturnsNonEmptyFilterChipList(
            KindleShelfFilterKind activeFilter, KindleShelfFilterKind[] chips, bool emptyChip)
        {
            // Arrange
            var sut = new KindleFiltersChipModelFactory();

            // Act
            var result = sut.BuildChipModels(activeFilter).ToList();

            // Assert
            Assert.That(result.Count, Is.EqualTo(chips.Length + (emptyChip ? 1 : 0)));

            // FilterKind is an Option. A chip with a kind must be one of the expected flags, and a
            // chip with none is allowed only when emptyChip is true.
            foreach (var item in result)
            {
                item.FilterKind.Match(
                    kind => {
                        Assert.That(chips, Contains.Item(kind));
                    },
                    () => { Assert.That(emptyChip, Is.True); }
                );
            }
        }
    }
}
