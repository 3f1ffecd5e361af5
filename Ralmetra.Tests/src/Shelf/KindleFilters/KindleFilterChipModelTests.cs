/*
 * Tests KindleFilterChipModel in two ways. First, its two constructors, one taking a filter kind
 * and a container and one taking only a container, must each reject a null container. Second,
 * running the remove command on a chip with no filter kind must call RestoreDefaultKindleFilters
 * on the account settings mock exactly once.
 */
using Ralmetra.Mobile.Common.Data;
using Ralmetra.Mobile.Db.Settings;
using Ralmetra.Mobile.Db.Settings.Models;
using Ralmetra.Mobile.IoC;
using Ralmetra.Shelf.KindleFilters;
using Moq;
using NUnit.Framework;
using System;

namespace Ralmetra.Tests.Shelf.KindleFilters
{
    [TestFixture]
    public class KindleFilterChipModelTests
    {
        private IContainer _container = null!;
        private Mock<IAccountSettings> _accountSettings = null!;
        private Mock<ISettingsReader> _settingsReader = null!;
        private Mock<ISettingsWriter> _settingsWriter = null!;
        
        [Test]
        public void Ctor_WhenGivenContainerIsNull_ThrowsArgumentNullException()
        {
            // Arrange / Act / Assert
            Assert.Multiple(() =>
            {
                // Assert.Multiple reports both overload checks together, so one throwing doesn't
                // hide a failure in the other.
                Assert.Throws<ArgumentNullException>(() =>
                {
                    new KindleFilterChipModel(KindleShelfFilterKind.HidePeriodical, null);
                });
                Assert.Throws<ArgumentNullException>(() =>
                {
                    new KindleFilterChipModel(null);
                });
            });
        }
        
        [Test]
        public void RemoveFilterCommand_WhenFilterKindIsNotSet_RestoresDefaultKindleFilters()
        {
            // Arrange
            _accountSettings.Setup(x => x.RestoreDefaultKindleFilters());
            
            // Only the container is passed, so the chip has no filter kind; the assertion below
            // confirms FilterKind has no value.
            var sut = new KindleFilterChipModel(_container);
            
            // Act
            sut.RemoveFilterCommand.Execute(null);
            
            // Assert
            Assert.Multiple(() =>
            {
                Assert.That(sut.FilterKind.HasValue, Is.False);
                // Times.Once fails the test if executing the command restores the defaults more
                // than once or not at all.
                _accountSettings.Verify(x => x.RestoreDefaultKindleFilters(), Times.Once);
            });
        }
        
        /// <summary>
        /// Runs a callback against the account settings mock object.
        /// </summary>
        private void SettingsWriterSetup(Action<IAccountSettings> action) => action(_accountSettings.Object);
        
        private ISettingsReader GetSettingsReader() => _settingsReader.Object;
        
        private ISettingsWriter GetSettingsWriter() => _settingsWriter.Object;
    }
}
