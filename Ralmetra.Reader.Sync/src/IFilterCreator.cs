/*
 * Builds a list of query filters, and adds supported-format filters to a given list.
 */
using System.Collections.Generic;

using Ralmetra.Core.Comm.Data.Filters;

namespace Ralmetra.Reader.Sync
{
	public interface IFilterCreator
	{
		List<AbstractQueryFilter> GetFilters();
		void AddSupportedFormatsFilters(List<AbstractQueryFilter> list);
	}
}
