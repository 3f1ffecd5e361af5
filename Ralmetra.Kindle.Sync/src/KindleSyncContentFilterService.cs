/*
 * Builds the query filters used for syncing: a fixed document filter for the Mobi content type,
 * and a pass that makes sure the filter list carries an options limit of 500.
 */
using System;
using System.Collections.Generic;
using Ralmetra.Core.Comm.Data.Filters;
using Ralmetra.Core.Comm.Data.ListItems;

namespace Ralmetra.Kindle.Sync
{
    public class KindleSyncContentFilterService : IKindleSyncContentFilterService
    {
        public AbstractQueryFilter GetSupportedFormatsFilter()
        {
            return new DocumentListFilter
            {
                Type = 14,
                Argument = DocumentContentType.Mobi
            };
        }

        /// <summary>
        /// This is an iterator, so nothing runs, not even the null check, until the result is
        /// enumerated. For example, [A, Options(limit 50)] yields [A, Options(limit 500)], and [A]
        /// yields [A, new Options(limit 500)].
        /// </summary>
        public IEnumerable<AbstractQueryFilter> IncludeOptionsFilter(IEnumerable<AbstractQueryFilter> filters)
        {
            if (filters == null)
            {
                throw new ArgumentNullException(nameof(filters));
            }

            var limitAdded = false;

            foreach (var filter in filters)
            {
                if (filter is OptionsFilter optionsFilter)
                {
                    // This changes the caller's filter object in place rather than a copy, and it
                    // overwrites any existing limit, larger or smaller.
                    optionsFilter.Options.Limit = 500;
                    limitAdded = true;
                }

                yield return filter;
            }

            // The new filter is appended after all given filters, and only when none of them was
            // an OptionsFilter.
            if (!limitAdded)
            {
                yield return new OptionsFilter()
                {
                    Options =
                    {
                        Limit = 500
                    }
                };
            }
        }
    }
}
