using System;
using System.Collections.Generic;
using Ralmetra.Core.Comm.Data.Filters;
using Ralmetra.Mobile.Common;
using Optional;

namespace Ralmetra.Mobile.Sync;

/// <summary>
/// Interface of service that allows to build filters which are used when retrieving new data from backend
/// </summary>
public interface ISyncContentFilterService
{
    /// <summary>
    /// Get filters based on current lib sync timestamp
    /// </summary>
    /// <returns>Set of <see cref="AbstractQueryFilter"/> which represent filters that define what content is to be synchronized</returns>
    IEnumerable<AbstractQueryFilter> GetContentFilters(Option<DateTimeOffset> lastSyncOrNone);

    /// <summary>
    /// Builds supported formats filters
    /// </summary>
    /// <param name="platformInfo">Information about the current platform</param>
    /// <returns>Sequence with formats filter added <see cref="IEnumerable{AbstractQueryFilter}"/></returns>
    IEnumerable<AbstractQueryFilter> AddSupportedFormatsFilters(IPlatformInfo platformInfo);

    /// <summary>
    /// Includes options filter, which currently defines which elements are to be fetched together with description 
    /// </summary>
    /// <param name="filters"><see cref="IEnumerable{AbstractQueryFilter}"/> Filters that were already created</param>
    /// <returns>Sequence with options filter added <see cref="IEnumerable{AbstractQueryFilter}"/></returns>
    IEnumerable<AbstractQueryFilter> IncludeOptionsFilter(IEnumerable<AbstractQueryFilter> filters);
}
