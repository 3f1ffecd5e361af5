using Ralmetra.Core.Comm.Data.Filters;

namespace Ralmetra.Kindle.Sync;

/// <summary>
/// Publications filtering service. Used for getting newest versions of specific objects.
/// </summary>
public interface IKindleSyncContentFilterService
{
    /// <summary>
    /// Supported publication filter
    /// </summary>
    AbstractQueryFilter GetSupportedFormatsFilter();

    /// <summary>
    /// Include options filter
    /// </summary>
    /// <param name="filters">Base filters</param>
    IEnumerable<AbstractQueryFilter> IncludeOptionsFilter(
        IEnumerable<AbstractQueryFilter> filters);
}
