/*
 * Opens the user's email app addressed to the country's support address, or shows an error dialog
 * naming that address when no app can take the mailto intent. The constructor stores the settings
 * reader and dialog service that WriteToSupport uses later.
 */
using System;
using System.Reactive.Linq;
using Android.App;
using Android.Content;
using Ralmetra.Dialogs;
using Ralmetra.Dialogs.Results;
using Ralmetra.Mobile.Common.Data;
using Ralmetra.Mobile.Db;
using Ralmetra.Mobile.Db.Settings;
using Ralmetra.Mobile.Db.Settings.Models;
using Ralmetra.Mobile.Localization;
using Ralmetra.Mobile.Platform;
using Ralmetra.Mobile.Common.Helpers;
using Uri = Android.Net.Uri;

namespace Ralmetra.Droid.Native
{
  public class DroidExternalEmailService : IExternalEmailService
  {
    private readonly ISettingsReader _settingsReader;
    private readonly IDialogService _dialogService;

    public DroidExternalEmailService(ISettingsReader settingsReader, IDialogService dialogService)
    {
      _settingsReader = settingsReader;
      _dialogService = dialogService;
    }

    /// <summary>
    /// Returns without waiting for the email app or the dialog; start failures other than
    /// ActivityNotFoundException reach the caller.
    /// </summary>
    public void WriteToSupport()
    {
      // The country decides which support address is used, both in the mailto link and in the
      // fallback dialog.
      var country = _settingsReader.GetSettings(appConfig => appConfig.Country);
      var context = Application.Context;
      var intent = new Intent(Intent.ActionSendto);
      // NewTask is needed when starting from the application context.
      intent.SetFlags(ActivityFlags.NewTask);
      intent.SetData(Uri.Parse($"mailto:{country.ToSupportEmailAddress()}"));
      try
      {
        // A SENDTO intent with a mailto URI resolves only to email apps, so with none installed
        // this throws ActivityNotFoundException.
        context.StartActivity(intent);
      }
      catch (ActivityNotFoundException)
      {
        var dialogModel = MessageDialogModel.Error(
                StringResources.ContactSupportAction,
                string.Format(StringResources.ContactUs_NoEmailApp, country.ToSupportEmailAddress()),
                StringResources.Ok);

        // Subscribe is given no handlers, so the dialog's result is discarded.
        _dialogService
            .ShowMessage(dialogModel)
            .RunInUIObserveOnUI()
            .Subscribe();
      }
    }
  }
}
