/*
 * Adds to IPublicationRepository two reads used by migration: a queryable of every time-stats
 * record, and the publications that take part in synchrobooks.
 */
using System.Collections.Generic;
using System.Linq;
using Ralmetra.Mobile.Db.Publications.Models;
using Ralmetra.Mobile.Db.Publications.Stats;

namespace Ralmetra.Mobile.Db.Publications
{
    public interface IPublicationMigrationRepository : IPublicationRepository
    {
        IQueryable<ITimeStats> GetAllTimeStats();
        IEnumerable<IPublication> GetPublicationsWithSynchrobooks();
    }
}
