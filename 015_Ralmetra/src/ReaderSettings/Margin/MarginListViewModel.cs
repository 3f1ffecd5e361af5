using System.Collections.ObjectModel;
using System.Linq;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Mobile.Db.Settings.Models;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Localization;
using Optional.Collections;

namespace Ralmetra.ReaderSettings.Margin
{
    /// <summary>
    /// The page margin list.
    /// </summary>
    public interface IMarginListViewModel : ISettingsListViewModel<double>
    {
    }

    /// <summary>
    /// Margins 1 to 10; the reader's current margin is chosen, choosing another stores it.
    /// </summary>
    public class MarginListViewModel : SettingsListViewModel<double>, IMarginListViewModel
    {
        public MarginListViewModel(IContainer container, IReaderSettings readerSettings)
            : base(container, readerSettings)
        {
            var items = Enumerable.Range(1, 10)
                .Select(margin => new SettingsListViewItem<double>(margin) { IsSelected = margin == readerSettings.Margins })
                .ToList();
            items.FirstOrNone(item => item.IsSelected).MatchSome(item => _selectedItem = item);
            Items = new ObservableCollection<SettingsListViewItem<double>>(items);
        }

        public override string Title => StringResources.MainReaderSettingsViewMargins;

        protected override void OnSelectedItemChanged(SettingsListViewItem<double> selectedItem)
        {
            Settings.UpdateMargins(selectedItem.Value);
            Items.ForEach(item => item.IsSelected = item.Value == selectedItem.Value);
        }
    }
}
