/*
 * Holds the outcome of a catalogue filters dialog: how it closed, the chosen format item, an
 * optional unlimited-only choice, and whether that choice changed.
 */
using Ralmetra.Mobile.Dialogs;

namespace Ralmetra.AudioServices
{
    public class CatalogueFiltersDialogResult<T> where T : DialogListItem
    {
        public DialogResult DialogResult { get; }
        public T FormatFilter { get; }
        public bool? UnlimitedOnly { get; }
        public bool UnlimitedOnlyChanged { get; }

        public CatalogueFiltersDialogResult(DialogResult dialogResult, T formatFilter, bool? unlimitedOnly, bool unlimitedOnlyChanged)
        {
            DialogResult = dialogResult;
            FormatFilter = formatFilter;
            UnlimitedOnly = unlimitedOnly;
            UnlimitedOnlyChanged = unlimitedOnlyChanged;
        }
    }
}
