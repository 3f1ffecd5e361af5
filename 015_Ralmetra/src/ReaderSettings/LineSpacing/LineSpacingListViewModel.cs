using System.Collections.ObjectModel;
using System.Linq;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Mobile.Db.Settings.Models;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Localization;
using Optional;
using Optional.Collections;

namespace Ralmetra.ReaderSettings.LineSpacing
{
    /// <summary>
    /// The line spacing list.
    /// </summary>
    public interface ILineSpacingListViewModel : ISettingsListViewModel<Option<double>>
    {
    }

    /// <summary>
    /// The book's own line spacing (None) or 1.0 to 2.0 in steps of 0.2; the reader's current
    /// spacing is chosen, choosing another stores it.
    /// </summary>
    public class LineSpacingListViewModel : SettingsListViewModel<Option<double>>, ILineSpacingListViewModel
    {
        private static readonly double[] Spacings = { 1.0, 1.2, 1.4, 1.6, 1.8, 2.0 };

        public LineSpacingListViewModel(IContainer container, IReaderSettings readerSettings)
            : base(container, readerSettings)
        {
            var items = new[] { Option.None<double>() }
                .Concat(Spacings.Select(spacing => spacing.Some()))
                .Select(spacing => new SettingsListViewItem<Option<double>>(spacing) { IsSelected = spacing == readerSettings.LineSpacing })
                .ToList();
            items.FirstOrNone(item => item.IsSelected).MatchSome(item => _selectedItem = item);
            Items = new ObservableCollection<SettingsListViewItem<Option<double>>>(items);
        }

        public override string Title => StringResources.MainReaderSettingsViewLineSpacing;

        protected override void OnSelectedItemChanged(SettingsListViewItem<Option<double>> selectedItem)
        {
            Settings.UpdateLineSpacing(selectedItem.Value);
            Items.ForEach(item => item.IsSelected = item.Value == selectedItem.Value);
        }
    }
}
