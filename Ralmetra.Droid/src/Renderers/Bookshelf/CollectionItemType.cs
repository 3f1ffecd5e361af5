/*
 * Item kinds in the bookshelf collection list: Empty, Collection and Trash.
 */
namespace Ralmetra.Droid.Renderers.Bookshelf
{
	public enum CollectionItemType
	{
		Empty,
		Collection,
		Trash
	}
}
