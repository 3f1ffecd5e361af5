/*
 * Item kinds in the bookshelf publication list: a publication or an empty entry.
 */
namespace Ralmetra.Droid.Renderers.Bookshelf
{
	public enum PublicationItemType
	{
		Publication,
		Empty,
	}
}
