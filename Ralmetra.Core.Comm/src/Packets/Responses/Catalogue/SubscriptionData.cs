/*
 * Holds one subscription offer: its length in months, its number of issues, its price as text and
 * its id. SubscriptionPointsData adds earned points and a minimum price; DetailedPaperResponse
 * tells the two apart on the wire by negating the id.
 */
using System;

namespace Ralmetra.Core.Comm.Packets.Responses.Catalogue
{
    /// <summary>
    ///     Use <see cref="New.SubscriptionDataNew" /> instead
    /// </summary>
    [Obsolete("Replaced by Catalogue.New.SubscriptionDataNew")]
    public class SubscriptionData
    {
        public int NumberOfMonths { get; set; }

        public int NumberOfIssues { get; set; }

        public string Price { get; set; }

        public long Id { get; set; }
    }

    /// <summary>
    ///     Use <see cref="New.SubscriptionPointsDataNew" /> instead
    /// </summary>
    public class SubscriptionPointsData : SubscriptionData
    {
        public int PointsToEarn { get; set; }

        public string MinPrice { get; set; }
    }
}
