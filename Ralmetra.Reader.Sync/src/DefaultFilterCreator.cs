/*
 * Builds the document query filters for a sync. An available-version-only filter is added on the
 * first sync, followed by filters for the content formats and hybrid comic issues that the
 * platform's native library supports.
 */
using System.Collections.Generic;
using Ralmetra.Core.Comm.Data.Filters;
using Ralmetra.Core.Comm.Data.ListItems;
using Ralmetra.Reader.Db;
using Ralmetra.Reader.Native;

namespace Ralmetra.Reader.Sync
{
    public class DefaultFilterCreator: IFilterCreator
    {
        public List<AbstractQueryFilter> GetFilters()
        {
            var filters = new List<AbstractQueryFilter>();

            // Wyślij filtr wersji dostępnej tylko gdy first sync (lastSync puste)
            if (Config.Instance.LastSync == null)
            {
                // LastSync is null only before the first sync has been recorded.
                filters.Add(new DocumentListFilter() { Argument = true, Type = (short)DocumentListFilterTypesDiv1.AvailableVersionOnly });
            }

            AddSupportedFormatsFilters(filters);
            return filters;
        }

        public void AddSupportedFormatsFilters(List<AbstractQueryFilter> list)
        {
            // EPUB is always included and serves as the baseline that the checks below extend.
            DocumentContentType filter = DocumentContentType.EPUB;
            if (Platform.Instance.NativeLib.SupportsAudio)
                filter |= DocumentContentType.MP3;
            if (Platform.Instance.NativeLib.SupportsMobi)
                filter |= DocumentContentType.MOBI;
            if (Platform.Instance.NativeLib.SupportsPdf)
                filter |= DocumentContentType.PDF;

            // A content-type filter is sent only when a format beyond EPUB is supported; for
            // example, audio plus PDF sends EPUB|MP3|PDF, while EPUB alone sends no filter.
            if (filter != DocumentContentType.EPUB)
            {
                list.Add(new DocumentListFilter() { Argument = filter, Type = (short)DocumentListFilterTypesDiv1.SutibleContentTypes });
            }

            // Added independently of the format filter above.
            if (Platform.Instance.NativeLib.SupportsHybridIssues)
            {
                list.Add(new DocumentListFilter() { Argument = true, Type = (short)DocumentListFilterTypesDiv1.SupportsDualComicsIssue });
            }
        }
    }
}
