namespace Ralmetra.Core.Comm.Http.Catalogue
{
    /// <summary>
    /// Values start at one and are explicit, so new members can be added without shifting existing
    /// numbers; BestMatch applies to searches only.
    /// </summary>
    public enum SortType
    {
        /// <summary>
        /// sort by popularity
        /// </summary>
        Popularity = 1,

        /// <summary>
        /// sort by date
        /// </summary>
        Date = 2,

        /// <summary>
        /// sort by recommended
        /// </summary>
        Recommended = 3,

        /// <summary>
        /// sort by price descending
        /// </summary>
        PriceDescending = 4,

        /// <summary>
        /// sort by price ascending
        /// </summary>
        PriceAscending = 5,

        /// <summary>
        /// sort by best match, search only
        /// </summary>
        BestMatch = 6
    }
}
