using System.Collections.Generic;
using System.Linq;
using Ralmetra.Kindle.Common.Models;

namespace Ralmetra.Kindle.Common.Db
{
    /// <summary>Everything the database file holds; serialized whole.</summary>
    public sealed class Store
    {
        public Application App { get; set; }
        public User User { get; set; }
        public UpdateState Update { get; set; }
        public Resolver Resolver { get; set; }

        public IEnumerable<BookMeta> GetAllBooks() => User?.AllBooks ?? Enumerable.Empty<BookMeta>();
    }
}
