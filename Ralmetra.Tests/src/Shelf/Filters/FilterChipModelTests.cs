/*
 * Checks how FilterChipModel is built and how its remove command behaves, using an account
 * settings mock whose writer is passed into the model. Both constructors must reject a null
 * writer. The two-argument form stores the given kind as a present optional, while the
 * one-argument form leaves FilterKind empty. Running RemoveFilterCommand on a chip with no kind
 * must reach RestoreDefaultFilters on the account settings mock.
 */
using System;
using Ralmetra.Mobile.Common.Data;
using Ralmetra.Mobile.Db.Settings;
using Ralmetra.Mobile.Db.Settings.Models;
using Ralmetra.Mobile.Tests.Utils;
using Moq;
using NUnit.Framework;
using Optional.Unsafe;
using Ralmetra.Shelf.Filters;

namespace Ralmetra.Tests.Shelf.Filters;

[TestFixture]
public class FilterChipModelTests
{
    private Mock<ISettingsWriter> _settingsWriter = null!;
    private Mock<IAccountSettings> _accountSettings = null!;

    [SetUp]
    public void SetUp()
    {
        _accountSettings = new Mock<IAccountSettings>();
        // The mocks are rebuilt for each test, so Verify never counts calls from an earlier test.
        _settingsWriter = _accountSettings.Writer();
    }

    [Test]
    public void Creation_ThrowsANE_SettingWriterIsNull()
    {
        // Assert
        Assert.Multiple(() =>
        {
            Assert.Throws<ArgumentNullException>(() =>
                new FilterChipModel(It.IsAny<ShelfFilterKind>(), null!));
            Assert.Throws<ArgumentNullException>(() =>
                new FilterChipModel(null!));
        });
    }

    /// <summary>
    /// Outside a setup expression, It.IsAny returns default(ShelfFilterKind), so this checks that
    /// the default kind comes back unchanged through FilterKind.
    /// </summary>
    [Test]
    public void Creation_SetsFilterKind_FilterIsPassedAsParameter()
    {
        // Arrange
        var filter = It.IsAny<ShelfFilterKind>();

        // Act
        var sut = new FilterChipModel(filter, _settingsWriter.Object);

        // Assert
        Assert.AreEqual(filter, sut.FilterKind.ValueOrFailure());
    }

    [Test]
    public void Creation_SetsNoneAsFilterKind_FilterNotPassedAsParameter()
    {
        // Act
        var sut = new FilterChipModel(_settingsWriter.Object);

        // Assert
        Assert.IsFalse(sut.FilterKind.HasValue);
    }

    /// <summary>
    /// A chip with no kind is expected to reset the filters to their defaults through the writer it
    /// was given.
    /// </summary>
    [Test]
    public void RemoveFilterCommand_RestoresDefaultFilters_FilterNotPassedAsParameter()
    {
        // Arrange
        _accountSettings.Setup(x => x.RestoreDefaultFilters());
        var sut = new FilterChipModel(_settingsWriter.Object);

        // Act
        sut.RemoveFilterCommand.Execute(null);

        // Assert
        _accountSettings.Verify(x => x.RestoreDefaultFilters());
    }
}
