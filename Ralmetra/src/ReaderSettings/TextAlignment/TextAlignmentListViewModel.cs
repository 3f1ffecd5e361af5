using System.Linq;
using Ralmetra.Mobile.Common.Data;
using Ralmetra.Mobile.Db.Settings.Models;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Localization;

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
            ShowValues(new[] { ViewerTextAlign.Original, ViewerTextAlign.Justify }, readerSettings.TextAlignment);
        }

        public override string Title => StringResources.MainReaderSettingsViewTextAlignment;

        protected override void OnSelectedItemChanged(SettingsListViewItem<ViewerTextAlign> selectedItem)
        {
            Settings.UpdateTextAlignment(selectedItem.Value);
            MarkChosen(selectedItem.Value);
        }
    }
}
