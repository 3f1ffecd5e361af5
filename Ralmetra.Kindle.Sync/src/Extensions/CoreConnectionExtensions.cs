using Ralmetra.Core.Comm.Client;
using Ralmetra.Core.Comm.Data.Filters;
using Ralmetra.Core.Comm.Data.ListItems;
using Ralmetra.Core.Comm.Data.Metadata;
using Ralmetra.Core.Comm.Packets.Requests;
using Ralmetra.Kindle.Db.Publications.Model;
using Optional;
using Optional.Collections;
using Optional.Unsafe;
using System;
using System.Collections.Generic;
using System.IO;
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
        /// Pages until the server returns an empty page or a page without a token; the token from each page's last entry is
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

                items.AddRange(res);

                // When the last entry has no token, there is no further page to request.
                if (!nextPageToken.HasValue)
                {
                    break;
                }

                optionsFilter.Options.NextPageToken = nextPageToken.ValueOrDefault();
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

        /// <summary>
        /// The publication's file links for this user and device: the whole-part answer of its
        /// requested version, read as document metadata.
        /// </summary>
        public static DocMetadata RetrieveDocumentContentMeta(this ICoreConnection connection, IKindlePublication publication)
        {
            if (connection == null)
            {
                throw new ArgumentNullException(nameof(connection));
            }

            if (publication == null)
            {
                throw new ArgumentNullException(nameof(publication));
            }

            var partsReq = new DocPartsRequest
            {
                DocumentId = publication.RemoteId,
                GetMiniature = false,
                MetadataOnly = false,
                RequestedVersion = publication.Version,
                CurrentVersion = -1
            };
            partsReq.AddWholePart();

            using var reader = new BinaryReader(connection.GetDocumentPart(partsReq).DataStream);
            return (DocMetadata)MetadataReader.read(reader, 9);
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
