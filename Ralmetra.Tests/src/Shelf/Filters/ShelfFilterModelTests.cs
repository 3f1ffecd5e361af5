/*
 * Checks ShelfFilterModel with the default filter kind and a writer taken from a fresh account
 * settings mock. The constructor must reject a null writer. IsActiveChangedCommand stays disabled
 * until CanBeChanged becomes true, and then it raises CanExecuteChanged. Setting either IsActive
 * or CanBeChanged must raise PropertyChanged.
 */
using System;
using Ralmetra.Mobile.Common.Data;
using Ralmetra.Mobile.Db.Settings;
using Ralmetra.Mobile.Db.Settings.Models;
using Ralmetra.Mobile.Tests.Utils;
using Moq;
using NUnit.Framework;
using Ralmetra.Core.TestUtils.Extensions;
using Ralmetra.Shelf.Filters;

namespace Ralmetra.Tests.Shelf.Filters;

[TestFixture]
public class ShelfFilterModelTests
{
    private Mock<ISettingsWriter> _settingsWriter = null!;
    private Mock<IAccountSettings> _accountSettings = null!;

    [SetUp]
    public void SetUp()
    {
        _accountSettings = new Mock<IAccountSettings>();
        _settingsWriter = _accountSettings.Writer();
    }

    [Test]
    public void Creation_ThrowsANE_SettingWriterIsNull()
    {
        // Assert
        Assert.Throws<ArgumentNullException>(() =>
            new ShelfFilterModel(It.IsAny<ShelfFilterKind>(), null!));
    }

    /// <summary>
    /// A new model starts with CanBeChanged false, so the command cannot execute. Setting the
    /// property must enable the command and also raise CanExecuteChanged; without the event,
    /// listeners would never ask CanExecute again.
    /// </summary>
    [Test]
    public void IsActiveChangedCommand_ObserveChangesOfCanBeChanged()
    {
        // Arrange
        var sut = new ShelfFilterModel(It.IsAny<ShelfFilterKind>(), _settingsWriter.Object);
        // The handler sets this flag, which shows the event fired and not only that CanExecute now
        // returns a different answer.
        var canExecuteHasChanged = false;
        sut.IsActiveChangedCommand.CanExecuteChanged += (_, _) => canExecuteHasChanged = true;

        // Assert
        Assert.IsFalse(sut.IsActiveChangedCommand.CanExecute(null));

        // Act
        sut.CanBeChanged = true;

        // Assert
        Assert.IsTrue(sut.IsActiveChangedCommand.CanExecute(null));
        Assert.IsTrue(canExecuteHasChanged);
    }

    [Test]
    public void IsActive_PropertyChangedEventIsRaised_OnValueChanged()
    {
        // Arrange
        var sut = new ShelfFilterModel(It.IsAny<ShelfFilterKind>(), _settingsWriter.Object);

        // Act / Assert
        sut.AssertPropertyChangedWasRaised(model => model.IsActive, model => model.IsActive = true);
    }

    /// <summary>
    /// CanBeChanged starts false, as the command test shows, so setting it to true is a real change
    /// of value.
    /// </summary>
    [Test]
    public void CanBeChanged_PropertyChangedEventIsRaised_OnValueChanged()
    {
        // Arrange
        var sut = new ShelfFilterModel(It.IsAny<ShelfFilterKind>(), _settingsWriter.Object);

        // Act / Assert
        sut.AssertPropertyChangedWasRaised(model => model.CanBeChanged, model => model.CanBeChanged = true);
    }
}
