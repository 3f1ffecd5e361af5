using System.Collections.ObjectModel;
using System.Linq;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Mobile.Common.Data;
using Ralmetra.Mobile.Db.Settings.Models;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Localization;
using Optional.Collections;

namespace Ralmetra.ReaderSettings.TextAlignment
{
    /// <summary>
    /// The text alignment list.
    /// </summary>
    public interface ITextAlignmentListViewModel : ISettingsListViewModel<ViewerTextAlign>
    {
    }

    /// <summary>
    /// The book's own alignment or justified text (the legacy justification is only read from old
    /// settings); the reader's current alignment is chosen, choosing another stores it.
    /// </summary>
    public class TextAlignmentListViewModel : SettingsListViewModel<ViewerTextAlign>, ITextAlignmentListViewModel
    {
        public TextAlignmentListViewModel(IContainer container, IReaderSettings readerSettings)
            : base(container, readerSettings)
        {
            var items = new[] { ViewerTextAlign.Original, ViewerTextAlign.Justify }
                .Select(align => new SettingsListViewItem<ViewerTextAlign>(align) { IsSelected = align == readerSettings.TextAlignment })
                .ToList();
            items.FirstOrNone(item => item.IsSelected).MatchSome(item => _selectedItem = item);
            Items = new ObservableCollection<SettingsListViewItem<ViewerTextAlign>>(items);
        }

        public override string Title => StringResources.MainReaderSettingsViewTextAlignment;

        protected override void OnSelectedItemChanged(SettingsListViewItem<ViewerTextAlign> selectedItem)
        {
            Settings.UpdateTextAlignment(selectedItem.Value);
            Items.ForEach(item => item.IsSelected = item.Value == selectedItem.Value);
        }
    }
}
