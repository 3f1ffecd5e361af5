// Stand-in for the product's book service (stubs/Server): the Api3 JSON calls (search, available
// formats, personalization, reviews) that the Api3 clients make, answered from the books folder, at
// /v1/… and under /svc/app3/v1/…, where the app reaches them.
using System;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Ralmetra.Core.Api3.AvailableFormats;
using Ralmetra.Core.Api3.Common;
using Ralmetra.Core.Api3.Personalization;
using Ralmetra.Core.Api3.Search;

namespace StubServer
{
    public sealed partial class BookServer
    {
        /// <summary>Where the app's Api3 clients have the service: https://&lt;server address&gt;/svc/app3/v1/….</summary>
        private const string Api3ServicePath = "/svc/app3";

        private bool HandleApi3(HttpListenerRequest request, HttpListenerResponse response, string path)
        {
            var query = request.QueryString;
            if (path.StartsWith(ReviewsPath, StringComparison.OrdinalIgnoreCase))
            {
                return HandleReviews(request, response, path);
            }

            switch (path.ToLowerInvariant())
            {
                case "/v1/search":
                    WriteJson(response, Search(query["SearchPhrase"] ?? string.Empty, ParseInt(query["Offset"], 0), ParseInt(query["Limit"], 20)));
                    return true;
                case "/v1/availableformats/ebook":
                case "/v1/availableformats/audio":
                    long[] ids = request.HttpMethod == "POST"
                        ? JsonConvert.DeserializeAnonymousType(ReadBody(request), new { Ids = Array.Empty<long>() }).Ids
                        : (query["ids"] ?? string.Empty).Split(',', StringSplitOptions.RemoveEmptyEntries).Select(long.Parse).ToArray();
                    WriteJson(response, new AvailableFormatsResponseDTO(ids.Select(Library.Find).Where(book => book != null)
                        .Select(book => (book.Id, Format: book.IsAudio ? AvailableFormat.Audio : AvailableFormat.Ebook))
                        .Select(book => new AvailableFormatsDTO(book.Id, book.Format, book.Format)).ToList()));
                    return true;
                case "/v1/anonymouslists":
                    WriteJson(response, new PersonalizedContent { Lists = new[] { AllBooksList() } });
                    return true;
                case "/v1/recommendation":
                    WriteJson(response, IsBasicAccount(request.Headers["Authorization"])
                        ? new PersonalizedContent { Lists = new[] { AllBooksList() } }
                        : new PersonalizedContent { Status = PersonalContentStatus.InvalidCredentials });
                    return true;
                default:
                    return false;
            }
        }

        private SearchResult Search(string phrase, int offset, int limit)
        {
            var found = Library.Books.Where(b => Contains(b.Title, phrase) || Contains(b.Author, phrase)).ToList();
            return new SearchResult
            {
                Status = SearchStatus.Ok,
                Books = found.Skip(offset).Take(limit).Select(ToBookItem).ToArray(),
                TotalBooksCount = found.Count,
            };
        }

        private PersonalizedList AllBooksList() => new PersonalizedList
        {
            Title = "Books",
            Books = Library.Books.Select(ToBookItem).ToArray(),
            ExpirationUtc = DateTime.UtcNow.AddHours(1),
        };

        private BookItem ToBookItem(Book book) => new BookItem(book.Id, $"http://{Address}/svc/catalogue/book/{book.Id}")
        {
            Title = book.Title,
            Author = book.Author,
            IsEbook = !book.IsAudio || book.LinkedId != null,
            IsAudiobook = book.IsAudio || book.LinkedId != null,
        };

        /// <summary>Basic authorization with the account's login and password.</summary>
        private bool IsBasicAccount(string authorization)
        {
            if (authorization == null || !authorization.StartsWith("Basic ", StringComparison.Ordinal))
            {
                return false;
            }

            string[] pair = Encoding.UTF8.GetString(Convert.FromBase64String(authorization.Substring(6))).Split(':', 2);
            return pair.Length == 2 && IsAccount(pair[0], pair[1]);
        }

        private static bool Contains(string text, string phrase) => text != null && text.Contains(phrase, StringComparison.CurrentCultureIgnoreCase);

        private static int ParseInt(string value, int fallback) => int.TryParse(value, out int parsed) ? parsed : fallback;
    }
}
