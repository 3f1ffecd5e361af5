using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using Prism.Mvvm;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Mobile.Common.Data;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Settings;
using Ralmetra.Mobile.IoC;
using Realms;
using Ralmetra.Shelf.KindleFilters;

namespace Ralmetra.Shelf.Kindle
{
    /// <summary>
    /// The Kindle shelf's chips of the active filters (with the chip restoring the defaults), kept
    /// in step with the stored filters; none are shown while no filter narrows the shelf.
    /// </summary>
    public class KindleBookshelfChipsViewModel : BindableBase, IKindleBookshelfChipsViewModel
    {
        private readonly IKindleFiltersChipModelFactory _chipModelFactory;
        private readonly Realm _realm;
        private readonly IDisposable _subscription;
        private IEnumerable<IKindleFilterChipModel> _filterChips = Enumerable.Empty<IKindleFilterChipModel>();

        public KindleBookshelfChipsViewModel(IContainer container)
        {
            if (container == null) throw new ArgumentNullException(nameof(container));

            _chipModelFactory = container.Resolve<IKindleFiltersChipModelFactory>();
            var realmFactory = container.Resolve<IRealmFactory>();
            _realm = realmFactory.GetInstance();
            _subscription = realmFactory.GetRealmRepository<ISettingsRepository>(_realm).Account
                .ObservePropertyWithValue(account => account.ActiveKindleShelfFilters)
                .ObserveOnUI()
                .Subscribe(UpdateChips);
        }

        public IEnumerable<IKindleFilterChipModel> FilterChips
        {
            get => _filterChips;
            private set
            {
                if (SetProperty(ref _filterChips, value))
                {
                    RaisePropertyChanged(nameof(CanShowChips));
                }
            }
        }

        public bool CanShowChips => FilterChips.Any();

        public void UpdateChips(KindleShelfFilterKind activeFilters) => FilterChips = _chipModelFactory.BuildChipModels(activeFilters);

        public void Dispose()
        {
            _subscription.Dispose();
            _realm.Dispose();
        }
    }
}
