/*
 * Declares quote access with no write members: all quotes, lookup by guid or id, and Modified.
 */
using System.Collections.Generic;
using Ralmetra.Reader.Db.Documents;

namespace Ralmetra.Reader.Db.UserItems {
	public interface IQuoteMapping {
		IEnumerable<IQuote> GetAll();
		IQuote getByGuid(string guid);
		IQuote GetById(long id);
		List<IQuote> Modified { get; }
	}
}
