using System;
using System.Windows.Input;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using Ralmetra.Dialogs;
using Ralmetra.Kindle.Db;
using Ralmetra.Kindle.Db.DataAccess;
using Ralmetra.Main;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Localization;

namespace Ralmetra.Shelf.Kindle
{
    /// <summary>
    /// What the empty Kindle shelf offers: with no Kindle paired, pairing one; with a Kindle, the
    /// catalogue to find books for it.
    /// </summary>
    public class KindleEmptyBookshelfViewModel : BindableBase, IKindleEmptyBookshelfViewModel
    {
        private readonly IContainer _container;
        private readonly IKindleRealmFactory _kindleRealmFactory;
        private readonly ICommand _configureKindleCommand;
        private readonly ICommand _openCatalogueCommand;
        private string _text;
        private string _actionText;
        private ICommand _actionCommand;

        public KindleEmptyBookshelfViewModel(IContainer container)
        {
            _container = container ?? throw new ArgumentNullException(nameof(container));
            _kindleRealmFactory = container.Resolve<IKindleRealmFactory>();
            _configureKindleCommand = new DelegateCommand(ConfigureKindle);
            _openCatalogueCommand = new DelegateCommand(() =>
                _container.Resolve<IMainScreenTabsController>().RequestTab(MainScreenTab.Shelves, MainScreenTab.Catalogue));
            UpdateEmptyView();
        }

        public string Text
        {
            get => _text;
            private set => SetProperty(ref _text, value);
        }

        public string ActionText
        {
            get => _actionText;
            private set => SetProperty(ref _actionText, value);
        }

        public ICommand ActionCommand
        {
            get => _actionCommand;
            private set => SetProperty(ref _actionCommand, value);
        }

        public void UpdateEmptyView()
        {
            var isKindlePaired = _kindleRealmFactory.UseRepository<IKindleSettingsRepository, bool>(
                repository => repository.KindleConfig.DeviceId.HasValue);
            Text = isKindlePaired ? StringResources.ShelfIsEmpty : StringResources.AddKindleDeviceView_Message;
            ActionText = isKindlePaired ? StringResources.MainTabCatalogue : StringResources.AddKindleDeviceView_AddDevice;
            ActionCommand = isKindlePaired ? _openCatalogueCommand : _configureKindleCommand;
        }

        private void ConfigureKindle()
        {
            var dialogs = _container.Resolve<IRalmetraDialogService>();
            if (dialogs.CanConfigureKindleDialogBeOpened())
            {
                dialogs.ShowConfigureKindle(new NavigationParameters()).Subscribe();
            }
        }
    }
}
