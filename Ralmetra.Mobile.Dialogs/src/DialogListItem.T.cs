/*
 * Extends a list entry with a payload of any chosen type.
 */
namespace Ralmetra.Mobile.Dialogs
{
	public class DialogListItem<T> : DialogListItem
	{
		public T ContentItem { get; set; }
	}
}
