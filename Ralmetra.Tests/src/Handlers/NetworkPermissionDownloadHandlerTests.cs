/*
 * Tests the handler that decides whether a download may run on the current network. The handler is
 * built through a DryIoc container holding mocked connectivity, GSM permission, dialog, native
 * dialog and realm factory services. Setup makes new mocks for every test and registers factories
 * that return them, so each test arranges its mocks and then calls CreateSut. The
 * CheckNetworkPermission tests cover the cases of no connection, Wi-Fi, another non-GSM
 * connection, and GSM with or without a stored permission. The
 * AskForPermissionToDownloadOnCurrentNetwork tests cover the yes/no dialog answer, storing that
 * answer for both synchrobook parts, and the native dialog path.
 */
using System;
using System.Threading.Tasks;

using Ralmetra.Dialogs;
using Ralmetra.Handlers;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Publications.Models;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.IoC.DryIoc;
using Ralmetra.Mobile.Sync;
using Ralmetra.Mobile.Sync.Download;
using Ralmetra.Mobile.Tests.Utils;

using Moq;
using Moq.Language.Flow;

using NUnit.Framework;

using Optional;

namespace Ralmetra.Tests.Handlers
{
	[TestFixture]
	public class NetworkPermissionDownloadHandlerTests
	{
		private Mock<IConnectivity> _connectivity;
		private Mock<IGsmPermissionService> _gsmPermissionService;
		private Mock<IDialogService> _dialogService;
		private Mock<INativeDialogService> _nativeDialogService;
		private Mock<IRealmFactory> _realmFactory;

		private IContainer _container;

		[SetUp]
		public void Setup()
		{
			_container = new DryIocAdapter();
			_connectivity = new Mock<IConnectivity>().SetupAllProperties();
			_gsmPermissionService = new Mock<IGsmPermissionService>().SetupAllProperties();
			_dialogService = new Mock<IDialogService>().SetupAllProperties();
			_nativeDialogService = new Mock<INativeDialogService>().SetupAllProperties();
			_realmFactory = new Mock<IRealmFactory>().SetupAllProperties();

			// Each registration's lambda reads the fixture field when it runs, so a handler
			// created in a test is given that test's mocks and not ones left over from an earlier
			// test.
			_container.RegisterType<IConnectivity>(() => _connectivity.Object);
			_container.RegisterType<IGsmPermissionService>(() => _gsmPermissionService.Object);
			_container.RegisterType<IDialogService>(() => _dialogService.Object);
			_container.RegisterType<IRealmFactory>(() => _realmFactory.Object);
			_container.RegisterType<INativeDialogService>(() => _nativeDialogService.Object);
		}

		/// <summary>
		/// Each test builds its own handler from the container; setups made on the mocks still
		/// apply to it, since Moq mocks answer calls from their current setups.
		/// </summary>
		private INetworkDownloadPermissionHandler CreateSut()
			=> NetworkDownloadPermissionHandler.Create(_container);

		/// <summary>
		/// Links the parts the way the handler learns them: the stored publication of the first id
		/// names the second as its synchrobook part.
		/// </summary>
		private void LinkSynchrobookParts(Guid firstPart, Guid secondPart)
		{
			var publication = Mock.Of<IPublication>(p => p.SynchrobookPartId() == secondPart.Some());
			// Only GetById for the first id is stubbed. Its Returns callback runs the selector the
			// handler passes on the fake publication and wraps the result in Some, so the
			// handler's own mapping is what yields Some(secondPart).
			_realmFactory
				.Setup(x => x.GetById<IPublication, Option<Guid>>(firstPart, It.IsAny<Func<IPublication, Option<Guid>>>()))
				.Returns((Guid _, Func<IPublication, Option<Guid>> partOf) => partOf(publication).Some());
		}

		[Test]
		public void CheckNetworkPermission_Returns_NoNetwork_When_There_Is_No_Network_Connection()
		{
			// Only IsConnected is arranged; the Wi-Fi and GSM checks stay at Moq's default of
			// false, so NoNetwork can only come from IsConnected being false.
			_connectivity
				.SetupGet(x => x.IsConnected)
				.Returns(false);

			Assert.AreEqual(CreateSut().CheckNetworkPermission(Guid.NewGuid()), NetworkPermissionState.NoNetwork);
		}

		[Test]
		public void CheckNetworkPermission_Returns_Allowed_When_There_Is_Wifi_Connection()
		{
			_connectivity
				.SetupGet(x => x.IsConnected)
				.Returns(true);

			_connectivity
				.Setup(x => x.IsWifiConnection())
				.Returns(true);

			Assert.AreEqual(CreateSut().CheckNetworkPermission(Guid.NewGuid()), NetworkPermissionState.Allowed);
		}

		[Test]
		public void CheckNetworkPermission_Returns_Allowed_When_There_Is_Connection_But_Its_Not_Gsm_Or_Wifi()
		{
			_connectivity
				.SetupGet(x => x.IsConnected)
				.Returns(true);

			_connectivity
				.Setup(x => x.IsWifiConnection())
				.Returns(false);

			// A connection that is neither Wi-Fi nor GSM counts as allowed without any stored
			// permission being consulted.
			_connectivity
				.Setup(x => x.IsGsmConnection())
				.Returns(false);

			Assert.AreEqual(CreateSut().CheckNetworkPermission(Guid.NewGuid()), NetworkPermissionState.Allowed);
		}

		[Test]
		public void CheckNetworkPermission_Returns_Allowed_When_There_Is_Gsm_Connection_And_Permissions_Are_Granted()
		{
			Guid id = Guid.NewGuid();
			_connectivity
				.SetupGet(x => x.IsConnected)
				.Returns(true);

			_connectivity
				.Setup(x => x.IsWifiConnection())
				.Returns(false);

			_connectivity
				.Setup(x => x.IsGsmConnection())
				.Returns(true);

			// CanDownloadOnGsm is set up for this id only, so a handler that queried another id
			// would get false and return RestrictedToWifi; the Verify below also requires the call
			// with this id.
			_gsmPermissionService
				.Setup(x => x.CanDownloadOnGsm(id))
				.Returns(true);

			Assert.AreEqual(CreateSut().CheckNetworkPermission(id), NetworkPermissionState.Allowed);

			_gsmPermissionService
				.Verify(x => x.CanDownloadOnGsm(id));
		}

		[Test]
		public void CheckNetworkPermission_Returns_RestrictedToWifi_When_There_Is_Gsm_Connection_And_Permissions_Are_Not_Granted()
		{
			Guid id = Guid.NewGuid();
			_connectivity
				.SetupGet(x => x.IsConnected)
				.Returns(true);

			_connectivity
				.Setup(x => x.IsWifiConnection())
				.Returns(false);

			_connectivity
				.Setup(x => x.IsGsmConnection())
				.Returns(true);

			// A stored refusal maps to RestrictedToWifi rather than NoNetwork, because a
			// connection does exist.
			_gsmPermissionService
				.Setup(x => x.CanDownloadOnGsm(id))
				.Returns(false);

			Assert.AreEqual(CreateSut().CheckNetworkPermission(id), NetworkPermissionState.RestrictedToWifi);

			_gsmPermissionService
				.Verify(x => x.CanDownloadOnGsm(id));
		}

		[Test]
		public async Task AskForPermissionToDownloadOnCurrentNetwork_Returns_Allowed_When_User_Granted_Permission()
		{
			Guid id = Guid.NewGuid();
			string title = "title";
			// The question is matched on the localized confirmation message, and any other text
			// would get the loose mock's default of false, so this test also pins the message the
			// handler asks with.
			_dialogService
				.Setup(x => x.AskYesNoQuestion(Localization.Shared_Global_NetworkDownloadConfirmationMessage))
				.Returns(true);

			// No publication lookup is stubbed here, so the result depends only on the dialog
			// answer.
			Assert.AreEqual(await CreateSut().AskForPermissionToDownloadOnCurrentNetwork(id, title), NetworkPermissionState.Allowed);
		}

		[Test]
		public async Task AskForPermissionToDownloadOnCurrentNetwork_Returns_RestrictedToWifi_When_User_Denied_Permission()
		{
			Guid id = Guid.NewGuid();
			string title = "title";
			// False is also the mock's default, so this setup documents the denial rather than
			// changing the outcome.
			_dialogService
				.Setup(x => x.AskYesNoQuestion(Localization.Shared_Global_NetworkDownloadConfirmationMessage))
				.Returns(false);

			Assert.AreEqual(await CreateSut().AskForPermissionToDownloadOnCurrentNetwork(id, title), NetworkPermissionState.RestrictedToWifi);
		}

		/// <summary>
		/// Only the first id is passed; the handler finds the second as the first's synchrobook part,
		/// and permission must be stored for it as well.
		/// </summary>
		[Test]
		public async Task AskForPermissionToDownloadOnCurrentNetwork_Store_Permission_For_Both_Part_Of_Synchrobook()
		{
			Guid firstPartOfSynchrobook = Guid.NewGuid();
			string title = "title";
			Guid secondPartOfSynchrobook = Guid.NewGuid();
			LinkSynchrobookParts(firstPartOfSynchrobook, secondPartOfSynchrobook);
			_dialogService
				.Setup(x => x.AskYesNoQuestion(Localization.Shared_Global_NetworkDownloadConfirmationMessage))
				.Returns(true);

			// The returned state is not checked here. The Verify calls below require
			// AllowGsmDownload at least once for each id, and the second id can only come from the
			// stubbed publication lookup.
			await CreateSut().AskForPermissionToDownloadOnCurrentNetwork(firstPartOfSynchrobook, title);

			_gsmPermissionService
				.Verify(x => x.AllowGsmDownload(firstPartOfSynchrobook));

			_gsmPermissionService
				.Verify(x => x.AllowGsmDownload(secondPartOfSynchrobook));
		}

		[Test]
		public async Task AskForPermissionToDownloadOnCurrentNetwork_Store_Restriction_For_Both_Part_Of_Synchrobook()
		{
			Guid firstPartOfSynchrobook = Guid.NewGuid();
			string title = "title";
			Guid secondPartOfSynchrobook = Guid.NewGuid();
			LinkSynchrobookParts(firstPartOfSynchrobook, secondPartOfSynchrobook);
			_dialogService
				.Setup(x => x.AskYesNoQuestion(Localization.Shared_Global_NetworkDownloadConfirmationMessage))
				.Returns(false);

			await CreateSut().AskForPermissionToDownloadOnCurrentNetwork(firstPartOfSynchrobook, title);

			// The denial is stored per part too, through DisallowGsmDownload instead of
			// AllowGsmDownload.
			_gsmPermissionService
				.Verify(x => x.DisallowGsmDownload(firstPartOfSynchrobook));

			_gsmPermissionService
				.Verify(x => x.DisallowGsmDownload(secondPartOfSynchrobook));
		}

		[Test]
		public async Task AskForPermissionToDownloadOnCurrentNetwork_Shows_Native_Dialog_When_Native_Flag_Is_Set()
		{
			var bookId = Guid.NewGuid();
			var title = "title";

			// Moq matches this argument with Equals, so the view model the handler builds must
			// compare equal to this one built from the download header, the confirmation message
			// and the title.
			var confirmationViewModel = new NativeDialogSpecialConfirmationViewModel
			{
				Header = Localization.Platform_NativeDialog_Download_Header,
				Message = Localization.Shared_Global_NetworkDownloadConfirmationMessage,
				BookTitle = title
			};

			// The third argument selects the native dialog path; only the call to the native
			// dialog service is verified, not the returned state.
			await CreateSut().AskForPermissionToDownloadOnCurrentNetwork(bookId, title, true);

			_nativeDialogService
				.Verify(x => x.ShowNativeDialogSpecialConfirmation(confirmationViewModel));
		}

		[Test]
		public async Task AskForPermissionToDownloadOnCurrentNetwork_ShouldReturnAllowed_WhenCheckboxWasSelected()
		{
			var bookId = Guid.NewGuid();
			var title = "title";
			var confirmationViewModel = new NativeDialogSpecialConfirmationViewModel
			{
				Header = Localization.Platform_NativeDialog_Download_Header,
				Message = Localization.Shared_Global_NetworkDownloadConfirmationMessage,
				BookTitle = title
			};

			// The dialog reports Ok with the checkbox flag set to true, and the handler must turn
			// this into Allowed.
			_nativeDialogService
				.Setup(x => x.ShowNativeDialogSpecialConfirmation(confirmationViewModel))
				.ReturnsAsync((NativeDialogResult.Ok, true));

			var result = await CreateSut().AskForPermissionToDownloadOnCurrentNetwork(bookId, title, true);

			Assert.AreEqual(result, NetworkPermissionState.Allowed);
		}
	}
}
