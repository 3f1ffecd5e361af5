using System;
using System.Reactive.Linq;
using Ralmetra.Dialogs;
using Ralmetra.Dialogs.Results;
using Ralmetra.Mobile.Db.Settings;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Localization;
using Ralmetra.Navigation;

namespace Ralmetra.Store
{
    /// <summary>
    /// The store screen that sells only to a user signed in with a Ralmetra account: anyone else is
    /// asked to sign in first, and the purchase does not start.
    /// </summary>
    public class ForceLoginStoreViewModel : StoreViewModel
    {
        private readonly ISettingsReader _settingsReader;
        private readonly IDialogService _dialogService;
        private readonly IAppNavigationService _navigationService;

        public ForceLoginStoreViewModel(IContainer container) : base(container)
        {
            _settingsReader = container.Resolve<ISettingsReader>();
            _dialogService = container.Resolve<IDialogService>();
            _navigationService = container.Resolve<IAppNavigationService>();
        }

        protected override void BuyPackage(StorePackage package)
        {
            if (_settingsReader.GetSettings(x => x.IsSignedInWithRalmetra))
            {
                base.BuyPackage(package);
                return;
            }

            _dialogService
                .ShowMessage(MessageDialogModel.Question(StringResources.LoginWithRalmetra, StringResources.AbonamentLoginToCzytelniaInPlay,
                    StringResources.Login, StringResources.Cancel))
                .Where(result => result == DialogResult.Positive)
                .SelectMany(_ => _navigationService.NavigateTo(Constants.Views.AppLoginView))
                .Subscribe();
        }
    }
}
