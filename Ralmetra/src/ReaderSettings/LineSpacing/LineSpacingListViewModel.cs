using System.Linq;
using Ralmetra.Mobile.Db.Settings.Models;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Localization;
using Optional;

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
            ShowValues(new[] { Option.None<double>() }.Concat(Spacings.Select(spacing => spacing.Some())), readerSettings.LineSpacing);
        }

        public override string Title => StringResources.MainReaderSettingsViewLineSpacing;

        protected override void OnSelectedItemChanged(SettingsListViewItem<Option<double>> selectedItem)
        {
            Settings.UpdateLineSpacing(selectedItem.Value);
            MarkChosen(selectedItem.Value);
        }
    }
}
