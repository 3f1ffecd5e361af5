/*
 * Tests for PlayerOnBoardingService's constructor, which takes a container, an onboarding target
 * and a TimeSpan. SetUp creates mocks for the onboarding service and the target, registers a
 * factory for the onboarding service in a new DryIoc container and makes that container global.
 * TearDown disposes the container after each test.
 */
using System;
using Ralmetra.Controls.OnBoarding;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Settings;
using Ralmetra.Mobile.Db.Settings.Models;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.IoC.DryIoc;
using Ralmetra.Player;
using Moq;
using NUnit.Framework;

namespace Ralmetra.Tests.Player;

/// <summary>
/// Only the constructor's argument checks are tested here; SetUp builds the mocks and the global
/// container they are resolved from.
/// </summary>
[TestFixture]
public class PlayerOnBoardingServiceTests
{
    private DryIocAdapter _container = null!;
    private Mock<IOnBoardingService> _onBoardingService = null!;
    private Mock<IPlayerOnBoardingTarget> _playerOnBoardingTarget = null!;
    private Mock<IRealmFactory> _realmFactory = null!;
    private Mock<IAudioSettings> _audioSettings = null!;
    private Mock<ISettingsRepository> _settingsRepository = null!;
    private Mock<IBluetoothConnectionService> _bluetoothConnectionService = null!;

    [SetUp]
    public void SetUp()
    {
        _onBoardingService = new Mock<IOnBoardingService>();
        _playerOnBoardingTarget = new Mock<IPlayerOnBoardingTarget>();
        _container = new DryIocAdapter();
        // Registered as a factory method, so each resolve of IOnBoardingService calls
        // GetOnBoardingService and gets the same mock object.
        _container.RegisterType(GetOnBoardingService);
        // Makes this container the global one that IoCContainer.Instance returns.
        IoCContainer.ConfigureContainer(_container);
    }

    [TearDown]
    public void TearDown() => _container.Dispose();

    [Test]
    public void Constructor_ContainerIsNull_ThrowsArgumentNullException()
    {
        //Assert
        Assert.Throws<ArgumentNullException>(() => new PlayerOnBoardingService(null!, _playerOnBoardingTarget.Object, TimeSpan.Zero));
    }

    /// <summary>
    /// This test takes its container from the global IoCContainer.Instance, which SetUp
    /// configures.
    /// </summary>
    [Test]
    public void Constructor_OnBoardingTargetsIsNull_ThrowsArgumentNullException()
    {
        //Assert
        Assert.Throws<ArgumentNullException>(() => new PlayerOnBoardingService(IoCContainer.Instance, null!, TimeSpan.Zero));
    }

    /// <summary>
    /// Factory used by the registration in SetUp.
    /// </summary>
    private IOnBoardingService GetOnBoardingService()
    {
        return _onBoardingService.Object;
    }

    private IRealmFactory GetRealmFactory()
    {
        return _realmFactory.Object;
    }

    /// <summary>
    /// Runs the given function on the settings repository mock and returns its result.
    /// </summary>
    private bool UseSettingsRepository(Func<ISettingsRepository, bool> func)
    {
        return func.Invoke(_settingsRepository.Object);
    }

    private IBluetoothConnectionService GetBluetoothConnectionService()
    {
        return _bluetoothConnectionService.Object;
    }

    private void SetupAudioSettings(bool automaticCarView)
    {
        // Sets what the audio settings mock reports for AutomaticCarView.
        _audioSettings.Setup(x => x.AutomaticCarView)
                          .Returns(automaticCarView);
    }

    private readonly IScheduleProvider _schedule = ImmediateScheduleProvider.Instance;

    /// <summary>
    /// Builds the service from the global container, the target mock and a zero TimeSpan.
    /// </summary>
    private IPlayerOnBoardingService CreateSut()
        => new PlayerOnBoardingService(IoCContainer.Instance, _playerOnBoardingTarget.Object, TimeSpan.Zero);
}
