/*
 * Settable record of one shelf: Id, Name, EditTime, an optional LastSyncTime, a removal flag and
 * LastSyncName.
 */
namespace Ralmetra.Mobile.LegacyDB.Models.Shelves
{
    public class BookShelfDto
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public long EditTime { get; set; }
        public long? LastSyncTime { get; set; }
        public bool IsRemoved { get; set; }
        public string LastSyncName { get; set; }
    }
}
