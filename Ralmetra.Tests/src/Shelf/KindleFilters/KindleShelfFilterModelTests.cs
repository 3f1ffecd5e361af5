/*
 * Tests KindleShelfFilterModel, built with the default filter kind and a settings writer taken
 * from the account settings mock. The tests check that a null writer is rejected. They also check
 * that IsActiveChangedCommand can't execute until CanBeChanged is set to true, and that setting it
 * raises CanExecuteChanged. Finally, setting IsActive and CanBeChanged must each raise
 * PropertyChanged. SetUp creates new mocks before each test.
 */
using System;
using Ralmetra.Core.TestUtils.Extensions;
using Ralmetra.Mobile.Common.Data;
using Ralmetra.Mobile.Db.Settings;
using Ralmetra.Mobile.Db.Settings.Models;
using Ralmetra.Shelf.KindleFilters;
using Ralmetra.Mobile.Tests.Utils;
using Moq;
using NUnit.Framework;

namespace Ralmetra.Tests.Shelf.KindleFilters;

[TestFixture]
public class KindleShelfFilterModelTests
{
    private Mock<ISettingsWriter> _settingsWriter;
    private Mock<IAccountSettings> _accountSettings;

    [SetUp]
    public void SetUp()
    {
        _accountSettings = new Mock<IAccountSettings>();
        // The writer mock comes from the account settings mock through a test-utility extension,
        // not from a separate new mock.
        _settingsWriter = _accountSettings.Writer();
    }
    
    [Test]
    public void Ctor_WhenGivenSettingsWriterIsNull_ThrowsArgumentNullException()
    {
        // given
        
        // when / then
        Assert.Throws<ArgumentNullException>(() =>
        {
            // It.IsAny outside a Setup just returns default(KindleShelfFilterKind), so the kind
            // here is the enum's default value.
            new KindleShelfFilterModel(It.IsAny<KindleShelfFilterKind>(), null);
        });
    }
    
    [Test]
    public void IsActiveChangedCommand_WhenCanBeChangedToggled_TogglesCanExecute()
    {
        // Arrange
        var sut = new KindleShelfFilterModel(It.IsAny<KindleShelfFilterKind>(), _settingsWriter.Object);
        
        var canExecuteHasChanged = false;
        // The handler is attached before CanBeChanged changes, since a raise before subscribing
        // would not be seen.
        sut.IsActiveChangedCommand.CanExecuteChanged += (_, _) =>
        {
            canExecuteHasChanged = true;
        };
        
        // Act
        var initialCanExecute = sut.IsActiveChangedCommand.CanExecute(null);
        
        // The first CanExecute returned false. Setting CanBeChanged to true must now both raise
        // CanExecuteChanged and make CanExecute return true.
        sut.CanBeChanged = true;
        var canExecute = sut.IsActiveChangedCommand.CanExecute(null);
        
        // Assert
        Assert.Multiple(() =>
        {
            Assert.IsFalse(initialCanExecute);
            
            Assert.IsTrue(canExecuteHasChanged);
            Assert.IsTrue(canExecute);
        });
    }
    
    [Test]
    public void IsActive_WhenValueChanged_RaisesPropertyChangedEvent()
    {
        // Arrange
        var sut = new KindleShelfFilterModel(It.IsAny<KindleShelfFilterKind>(), _settingsWriter.Object);
        
        // Act
        // Assert
        sut.AssertPropertyChangedWasRaised(x => x.IsActive, model =>
        {
            // The helper asserts that this assignment raises PropertyChanged naming IsActive.
            model.IsActive = true;
        });
    }
    
    [Test]
    public void CanBeChanged_WhenValueChanged_RaisesPropertyChangedEvent()
    {
        // Arrange
        var sut = new KindleShelfFilterModel(It.IsAny<KindleShelfFilterKind>(), _settingsWriter.Object);
        
        // Act
        // Assert
        sut.AssertPropertyChangedWasRaised(x => x.CanBeChanged, model =>
        {
            model.CanBeChanged = true;
        });
    }
    
    /// <summary>
    /// Runs a callback against the account settings mock object.
    /// </summary>
    private void SettingsWriterSetup(Action<IAccountSettings> action) => action(_accountSettings.Object);
}
