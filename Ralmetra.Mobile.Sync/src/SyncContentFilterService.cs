/*
 * Builds the query filters sent with a content sync. Format filters describe the extra document
 * types the platform can show. A sync with no previous sync time also adds an options filter that
 * includes trash data. IncludeOptionsFilter then ensures that some options filter carries the
 * cover widths and the response limit, appending one when none is present.
 */
using System;
using System.Collections.Generic;
using Ralmetra.Core.Comm.Data;
using Ralmetra.Core.Comm.Data.Filters;
using Ralmetra.Core.Comm.Data.ListItems;
using Ralmetra.Mobile.Common;
using Ralmetra.Mobile.IoC;

namespace Ralmetra.Mobile.Sync
{
    public class SyncContentFilterService : ISyncContentFilterService
    {
        /// <summary>
        /// Item limit applied to every options filter that passes through IncludeOptionsFilter.
        /// </summary>
        private const int ResponseLimit = 500;
        private readonly IPlatformInfo _platformInfo;

        public SyncContentFilterService(IPlatformInfo platformInfo)
        {
            _platformInfo = platformInfo;
        }

        public IEnumerable<AbstractQueryFilter> GetContentFilters(
            Optional.Option<DateTimeOffset> lastSyncOrNone)
        {
            // With a previous sync time, only the format filters are kept, so IncludeOptionsFilter
            // appends a fresh options filter without IncludeTrashData. Without one, the options
            // filter built here gets its widths filled in place.
            return IncludeOptionsFilter(
                lastSyncOrNone.Match<List<AbstractQueryFilter>>(_ => new List<AbstractQueryFilter>(
                        AddSupportedFormatsFilters(_platformInfo)),
                    () => new List<AbstractQueryFilter>(AddSupportedFormatsFilters(_platformInfo))
                    {
                        new OptionsFilter
                        {
                            Options =
                            {
                                IncludeTrashData = true,
                                Limit = ResponseLimit
                            }
                        }
                    }));
        }

        public IEnumerable<AbstractQueryFilter> AddSupportedFormatsFilters(IPlatformInfo platformInfo)
        {
            var filters = new List<AbstractQueryFilter>();
            // Ebook is always included and the flags below are OR-ed onto it; for example, a
            // platform supporting audio and PDF yields Ebook | Audio | Pdf.
            var supportedContentTypes = DocumentContentType.Ebook;

            if (platformInfo.SupportsAudio)
            {
                supportedContentTypes |= DocumentContentType.Audio;
            }

            if (platformInfo.SupportsMobi)
            {
                supportedContentTypes |= DocumentContentType.Mobi;
            }

            if (platformInfo.SupportsPdf)
            {
                supportedContentTypes |= DocumentContentType.Pdf;
            }

            // An Ebook-only platform therefore sends no content-type filter.
            if (supportedContentTypes != DocumentContentType.Ebook)
            {
                var supportedContentTypeFilter = new DocumentListFilter
                {
                    Argument = supportedContentTypes,
                    Type = 14
                };
                filters.Add(supportedContentTypeFilter);
            }

            if (platformInfo.SupportsHybridIssues)
            {
                var supportedHybridPublicationTypeFilter = new DocumentListFilter
                {
                    Argument = true,
                    Type = 15
                };
                filters.Add(supportedHybridPublicationTypeFilter);
            }
            return filters;
        }

        public virtual IEnumerable<AbstractQueryFilter> IncludeOptionsFilter(
            IEnumerable<AbstractQueryFilter> filters)
        {
            if (filters == null)
            {
                throw new ArgumentNullException(nameof(filters));
            }

            // As an iterator, this method runs nothing until enumeration starts. The null check,
            // the container lookup and the changes to existing options filters happen on
            // enumeration, and again on each re-enumeration.
            var layoutInfo = IoCContainer.Instance.Resolve<ILayoutInfo>();
            var coverMaxWidthPx = layoutInfo.CoverMaxWidthPx;
            var coverOptionAdded = false;
            foreach (var filter in filters)
            {
                if (filter is OptionsFilter fromFilters)
                {
                    // Existing options filters are changed in place, so the caller's filter
                    // objects keep these widths and this limit after enumeration.
                    fromFilters.Options.CoverWidth = layoutInfo.CoverMaxWidthPx;
                    fromFilters.Options.PlayerImageWidth = layoutInfo.PlaybackCoverWidthPx;
                    fromFilters.Options.Limit = ResponseLimit;
                    coverOptionAdded = true;
                }
                yield return filter;
            }

            if (!coverOptionAdded)
            {
                yield return new OptionsFilter
                {
                    Options =
                    {
                        CoverWidth = coverMaxWidthPx,
                        PlayerImageWidth = layoutInfo.PlaybackCoverWidthPx,
                        Limit = ResponseLimit
                    }
                };
            }
        }
    }
}
