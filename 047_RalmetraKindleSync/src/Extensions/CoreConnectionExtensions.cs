using Ralmetra.Core.Comm.Client;
using Ralmetra.Core.Comm.Data.Filters;
using Ralmetra.Core.Comm.Data.ListItems;
using Ralmetra.Core.Comm.Packets.Requests;
using Optional;
using Optional.Collections;
using Optional.Unsafe;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ralmetra.Kindle.Sync.Extensions
{
    public static class CoreConnectionExtensions
    {
        /// <summary>
        /// Largest page asked of the server per listDocuments call.
        /// </summary>
        private const int ListDocumentsChunkSize = 500;

        /// <summary>
        /// Pages until the server returns an empty page; the token from each page's last entry is
        /// sent with the next request.
        /// </summary>
        public static List<AbstractListItem> ListDocuments(this ICoreConnection connection)
        {
            if (connection == null)
            {
                throw new ArgumentNullException(nameof(connection));
            }

            var optionsFilter = CreateOptionsFilter();
            var filters = CreateFilterData(optionsFilter);

            var items = new List<AbstractListItem>();

            while (true)
            {
                var res = connection.ListDocuments(filters);
                if (res.Count == 0)
                {
                    break;
                }

                var nextPageToken = GetNextPageToken(res);
                // When the last entry has no token, the token is reset to null for the next
                // request.
                optionsFilter.Options.NextPageToken = nextPageToken.ValueOrDefault();

                items.AddRange(res);
            }

            return items;
        }

        /// <summary>
        /// Ends the Kindle session, confirming to the server the publications whose sync finished;
        /// the Kindle reports no removed books here.
        /// </summary>
        public static void LogoutKindle(this ICoreConnection connection, IEnumerable<PublicationId> confirmedItems)
        {
            if (connection == null)
            {
                throw new ArgumentNullException(nameof(connection));
            }

            connection.LogoutConfirmed(confirmedItems.ToList(), Array.Empty<long>());
        }

        private static OptionsFilter CreateOptionsFilter() => new OptionsFilter
        {
            Options =
            {
                Limit = ListDocumentsChunkSize
            }
        };

        /// <summary>
        /// The options filter is added by reference, so changing its page token changes the next
        /// request.
        /// </summary>
        private static List<AbstractQueryFilter> CreateFilterData(AbstractQueryFilter optionsFilter)
        {
            var filters = new List<AbstractQueryFilter>
            {
                new DocumentListFilter
                {
                    Argument = DocumentContentType.BOOK_SOURCE,
                    Type = 14
                }
            };

            filters.Add(optionsFilter);

            return filters;
        }

        /// <summary>
        /// Only the last UnlimitedDocumentListItem counts; a page without one yields None.
        /// </summary>
        private static Option<string> GetNextPageToken(IEnumerable<AbstractListItem> items)
        {
            var lastItem = items.OfType<UnlimitedDocumentListItem>().LastOrNone();

            return lastItem.FlatMap(item => item.NextPageToken.SomeNotNull());
        }
    }
}
