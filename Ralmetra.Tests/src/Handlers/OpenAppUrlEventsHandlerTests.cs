/*
 * Checks that the OpenAppUrlEventsHandler constructor rejects a null argument with
 * ArgumentNullException.
 */
#region Using Directives

using System;
using System.Reactive.Linq;

using Ralmetra.Core.Utils.Client;
using Ralmetra.Handlers;
using Ralmetra.Main;
using Ralmetra.Mobile.Db.Settings;
using Ralmetra.Mobile.Db.Settings.Models;
using Ralmetra.Mobile.IoC;

using Moq;

using NUnit.Framework;

using Optional.Unsafe;

#endregion

namespace Ralmetra.Tests.Handlers
{
	[TestFixture]
	public class OpenAppUrlEventsHandlerTests
	{
		#region Constructors

		public OpenAppUrlEventsHandlerTests()
		{
			_schedule.Init(true);
		}

		#endregion

		#region Instance Fields

		private const string CatalogueAddress = "mobile-beta.catalogue.example";

		private IContainer _container;
		private Mock<IMainScreenTabsController> _mainScreenTabsController;
		private Mock<ISettingsReader> _settingsReader;
		private Mock<IAppConfig> _appConfig;
		private OpenAppUrlEventsHub _hub;
		/// <summary>
		/// Field initializers run before the constructor body, so this provider is already assigned
		/// when the constructor calls Init(true) on it.
		/// </summary>
		private readonly IScheduleProvider _schedule = ImmediateScheduleProvider.Instance;

		#endregion

		#region Instance Methods

		[Test]
		public void
			Init_NullPassedToConstructor_ArgumentNullExceptionIsThrown()
		{
			Assert.Throws<ArgumentNullException>(
				() =>
				{
					// The only argument is null, and the exception must come from the constructor
					// itself.
					new OpenAppUrlEventsHandler(null);
				});
		}

		private string GetCatalogueDomain(Func<IAppConfig ,string> selector) => selector.Invoke(_appConfig.Object);

		#endregion
	}
}
