using Optional;
using Ralmetra.Dialogs.Results;
using Ralmetra.Mobile.Db.Settings;
using Ralmetra.Mobile.Db.Settings.Models;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Localization;

namespace Ralmetra.Dialogs.Password;

/// <summary>
/// Asks for the account's new password once the server refused the stored one: the left action
/// checks the password (not empty, long enough) and stores it as the account's, for the sync that
/// follows; the right one logs out. The caller (the sync error handler) syncs again or logs out.
/// </summary>
public class WrongPasswordDialogModel : PasswordActionDialogModel
{
    private readonly ISettingsWriter _settingsWriter;

    public WrongPasswordDialogModel(IContainer container)
        : base(StringResources.protocol_Invalid_password_or_user_name, StringResources.PasswordHint, StringResources.Update, StringResources.log_out)
    {
        if (container == null)
        {
            throw new ArgumentNullException(nameof(container));
        }

        _settingsWriter = container.Resolve<ISettingsWriter>();
    }

    protected override Task LeftAction()
    {
        if (ForceValidatePassword())
        {
            _settingsWriter.WriteSettings((IAppConfig config) =>
                config.SaveSignUpConfig(config.UserName.ValueOr(string.Empty), Password, config.DeviceIdOrDefault, config.UserDomain, Option.None<string>()));
            PublishResult(PasswordActionResult.LeftButtonAction);
        }

        return Task.CompletedTask;
    }

    protected override Task RightAction()
    {
        PublishResult(PasswordActionResult.RightButtonAction);
        return Task.CompletedTask;
    }
}
