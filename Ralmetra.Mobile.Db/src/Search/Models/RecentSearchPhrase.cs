using Realms;

namespace Ralmetra.Mobile.Db.Search.Models
{
    [Preserve(AllMembers = true)]
    internal class RecentSearchPhrase : RealmObject, IRecentSearchPhrase
    {
        /// <summary>
        /// The phrase is the key, so searching it again keeps one record.
        /// </summary>
        [PrimaryKey]
        public string Phrase { get; set; }
    }
}
