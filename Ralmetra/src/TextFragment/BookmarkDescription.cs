using System;
using System.Collections.Generic;
using System.Linq;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Publications;
using Ralmetra.Mobile.Db.Publications.Models;
using Ralmetra.Mobile.IoC;
using Optional;
using Optional.Unsafe;

namespace Ralmetra.TextFragment
{
    /// <summary>
    /// A bookmark to toggle in a publication: where it lies and the name it is listed under.
    /// </summary>
    public abstract class BookmarkDescription
    {
        protected BookmarkDescription(Guid publicationLocalId, string title)
        {
            PublicationLocalId = publicationLocalId;
            Title = title ?? throw new ArgumentNullException(nameof(title));
        }

        public Guid PublicationLocalId { get; }

        public string Title { get; }

        /// <summary>
        /// The encoded position (chapter or file index and offset) stored as the bookmark's start.
        /// </summary>
        public abstract long TextStart { get; }

        /// <summary>
        /// The name before any "(n)" suffix.
        /// </summary>
        protected abstract string BaseName();

        /// <summary>
        /// The base name, with "(n)" appended when the publication already has bookmarks of that
        /// name: n is one more than the bookmarks named the base name or the base name with a
        /// number in brackets.
        /// </summary>
        public string UniqueName()
        {
            var baseName = BaseName();
            var names = IoCContainer.Instance.Resolve<IRealmFactory>()
                .UseRepository<IReadRepository<IPublication>, List<string>>(r => r.GetById(PublicationLocalId)
                    .Map(p => p.Bookmarks.Select(b => b.Name).Where(n => n.HasValue).Select(n => n.ValueOrFailure()).ToList())
                    .ValueOr(new List<string>()));
            var taken = names.Count(name => name == baseName || IsNumbered(name, baseName));

            return taken == 0 ? baseName : $"{baseName}({taken + 1})";
        }

        private static bool IsNumbered(string name, string baseName) =>
            name.Length > baseName.Length + 2
            && name.StartsWith(baseName + "(", StringComparison.Ordinal)
            && name.EndsWith(")", StringComparison.Ordinal)
            && int.TryParse(name.Substring(baseName.Length + 1, name.Length - baseName.Length - 2), out _);
    }
}
