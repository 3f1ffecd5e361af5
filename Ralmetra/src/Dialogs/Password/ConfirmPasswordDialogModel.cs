using System.Reactive.Linq;
using Mopups.Interfaces;
using Optional;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Dialogs.Results;
using Ralmetra.Mobile.Common.Requests;
using Ralmetra.Mobile.Db.Settings;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Localization;
using Ralmetra.Mobile.Sync;
using Ralmetra.Mobile.Sync.Connection;
using static Ralmetra.Events.UiEvents;

namespace Ralmetra.Dialogs.Password;

/// <summary>
/// Asks for the account's password before deleting the account: the left action cancels, the
/// right one checks the password (not empty, long enough, the account's own), asks the service to
/// delete the account, logs the user out, closes the popups and restarts the UI.
/// </summary>
public class ConfirmPasswordDialogModel : PasswordActionDialogModel
{
    private readonly Mobile.Sync.IConnectivity _connectivity;
    private readonly IConnectionFactory _connectionFactory;
    private readonly IUserManager _userManager;
    private readonly ISettingsReader _settingsReader;
    private readonly IPopupNavigation _popupNavigation;

    public ConfirmPasswordDialogModel(IContainer container)
        : base(StringResources.DeleteAccountHeader, StringResources.PasswordHint, StringResources.Cancel, StringResources.DeleteAccountContinue)
    {
        if (container == null)
        {
            throw new ArgumentNullException(nameof(container));
        }

        _connectivity = container.Resolve<Mobile.Sync.IConnectivity>();
        _connectionFactory = container.Resolve<IConnectionFactory>();
        _userManager = container.Resolve<IUserManager>();
        _settingsReader = container.Resolve<ISettingsReader>();
        _popupNavigation = container.Resolve<IPopupNavigation>();
    }

    protected override Task LeftAction()
    {
        PublishResult(PasswordActionResult.LeftButtonAction);
        return Task.CompletedTask;
    }

    protected override async Task RightAction()
    {
        if (!ForceValidatePassword())
        {
            return;
        }

        if (_settingsReader.GetSettings(c => c.Password).Map(stored => stored != Password).ValueOr(true))
        {
            PasswordError = StringResources.LoginInvalidErrorOrPassword;
            return;
        }

        if (!_connectivity.IsConnected)
        {
            PasswordError = StringResources.err_network;
            return;
        }

        IsRightActionInProgress = true;
        try
        {
            var deleteError = await ObservableFactory.CreateSingle(() => _connectionFactory.CreateCatalogue().TryToDeleteAccount()).RunInTask();
            if (deleteError.HasValue)
            {
                PasswordError = deleteError.ValueOr(StringResources.DeleteAccountUnknownError);
                return;
            }

            var loggedOut = await _userManager.Logout();
            if (!loggedOut.HasValue)
            {
                PasswordError = StringResources.DeleteAccountUnknownError;
                return;
            }

            await _popupNavigation.PopAllAsync(false);
            LegalInfoClosed.Publish();
            AppRequests.RestartUiRequest.Publish();
            PublishResult(PasswordActionResult.RightButtonAction);
        }
        finally
        {
            IsRightActionInProgress = false;
        }
    }
}
