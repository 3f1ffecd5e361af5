/*
 * Links one shelf, by ShelfId, to one version, by VersionId.
 */
namespace Ralmetra.Mobile.LegacyDB.Models.Shelves
{
    public class BookShelfItemDto
    {
        public long ShelfId { get; set; }
        public long VersionId { get; set; }
    }
}
