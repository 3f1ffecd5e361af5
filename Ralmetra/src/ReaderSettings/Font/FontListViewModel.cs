/*
 * Builds the reader's font picker from the font repository, marking whichever font equals the
 * current font setting as selected. Later selections write the chosen font back to the settings
 * and refresh every item's selected flag.
 */
using System.Collections.ObjectModel;
using System.Linq;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Mobile.Db.Settings.Models;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Localization;
using Ralmetra.Viewer.Font;
using Optional.Collections;

namespace Ralmetra.ReaderSettings.Font;

public class FontListViewModel : SettingsListViewModel<ViewerFont>, IFontListViewModel
{
    private readonly IViewerFontSettings _viewerFontSettings;
    public override string Title => StringResources.MainReaderSettingsViewFont;

    public FontListViewModel(IContainer container, IReaderSettings readerSettings)
        : base(container, readerSettings)
    {
        var fontsRepository = container.Resolve<IViewerFontRepository>();

        _viewerFontSettings = container.Resolve<IViewerFontSettings>();
        var currentFont = _viewerFontSettings.CurrentFont;
        var items = fontsRepository.GetFonts().Select(font =>
                new FontListViewItem(font)
                {
                    IsSelected = font.Equals(currentFont)
                })
            .ToList();

        // Sets the selected-item field directly instead of through a property. If no font equals
        // the current one, nothing starts selected.
        items.FirstOrNone(item => item.IsSelected)
            .MatchSome(item => _selectedItem = item);

        Items = new ObservableCollection<SettingsListViewItem<ViewerFont>>(items);
    }

    protected override void OnSelectedItemChanged(SettingsListViewItem<ViewerFont> selectedItem)
    {
        _viewerFontSettings.CurrentFont = selectedItem.Value;
        // Compares by value, so every item equal to the chosen font is marked and all others are
        // cleared.
        Items.ForEach(item => item.IsSelected = item.Value.Equals(selectedItem.Value));
    }
}
