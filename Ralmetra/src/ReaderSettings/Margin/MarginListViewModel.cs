using System.Linq;
using Ralmetra.Mobile.Db.Settings.Models;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Localization;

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
            ShowValues(Enumerable.Range(1, 10).Select(margin => (double)margin), readerSettings.Margins);
        }

        public override string Title => StringResources.MainReaderSettingsViewMargins;

        protected override void OnSelectedItemChanged(SettingsListViewItem<double> selectedItem)
        {
            Settings.UpdateMargins(selectedItem.Value);
            MarkChosen(selectedItem.Value);
        }
    }
}
