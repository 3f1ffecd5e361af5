/*
 * Pairs how a list dialog closed with the chosen item, both set once at construction and read-only
 * after.
 */
namespace Ralmetra.Mobile.Dialogs
{
	public class DialogListResult<T> where T : DialogListItem
	{
		public DialogResult DialogResult { get; }
		public T SelectedItem { get; }

		public DialogListResult(DialogResult dialogResult, T selectedItem)
		{
			DialogResult = dialogResult;
			SelectedItem = selectedItem;
		}
	}
}
