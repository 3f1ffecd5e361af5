/*
 * Holds a DryIoc container, a mocked settings writer and a mocked app config for push token status
 * handler tests; WithAppConfig passes the mocked config object to an action the caller supplies.
 */
using System;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Handlers;
using Ralmetra.Mobile.Db.Settings;
using Ralmetra.Mobile.Db.Settings.Models;
using Ralmetra.Mobile.IoC.DryIoc;
using Moq;
using NUnit.Framework;

namespace Ralmetra.Tests.Handlers;

[TestFixture]
public class PushTokenStatusEventHandlerTests
{
    private DryIocAdapter _container = null!;
    private Mock<ISettingsWriter> _settingsWriter = null!;
    private Mock<IAppConfig> _appConfig = null!;

    private void WithAppConfig(Action<IAppConfig> action)
    {
        action(_appConfig.Object);
    }
}
