/*
 * Tests that OperatorChooseViewModel refuses a null navigation service. The helper builds the view
 * model from the navigation service mock.
 */
using Ralmetra.Core.Utils.Client;
using Ralmetra.SignIn;
using Moq;
using DryIoc;
using Ralmetra.Mobile.Common;
using Ralmetra.Mobile.IoC.DryIoc;
using Ralmetra.Navigation;
using Ralmetra.Tests.Core.TestUtils;
using NUnit.Framework;
using System;
using Assert = Ralmetra.Tests.Core.TestUtils.NUnitAssertExtension;

namespace Ralmetra.Tests.SignIn;

[TestFixture]
public class OperatorChooseViewModelTests
{
    private readonly IScheduleProvider _schedule = ImmediateScheduleProvider.Instance;
    private DryIocAdapter _container;

    private Mock<IPlatformInfo> _platformInfo;
    private Mock<IDeviceInfo> _deviceInfo;
    private Mock<IAppNavigationService> _navigationService;

    /// <summary>
    /// The null is passed directly rather than through CreateSut, because the helper always
    /// supplies the mock's object.
    /// </summary>
    [Test]
    public void Constructor_NavigationServiceIsNull_ThrowsArgumentNullException()
    {
        // Act
        Assert.Throws<ArgumentNullException>(() => new OperatorChooseViewModel(null));
    }

    private OperatorChooseViewModel CreateSut()
    {
        return new OperatorChooseViewModel(_navigationService.Object);
    }
}
