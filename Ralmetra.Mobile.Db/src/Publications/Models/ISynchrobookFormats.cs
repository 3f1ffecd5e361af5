/*
 * Groups a synchrobook's AvailableFormat under three offers: retail, unlimited and library
 * unlimited.
 */
using Ralmetra.Core.Api3.AvailableFormats;

namespace Ralmetra.Mobile.Db.Publications.Models
{
    public interface ISynchrobookFormats
    {
        AvailableFormat Retail { get; }
        AvailableFormat Unlimited { get; }
        AvailableFormat LibraryUnlimited { get; }
    }
}
