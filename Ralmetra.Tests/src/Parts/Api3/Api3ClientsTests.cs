using System.Net.Http;
using Ralmetra.Core.Api3.AvailableFormats;
using Ralmetra.Core.Api3.AvailableFormats.Client;
using Ralmetra.Core.Api3.Personalization;
using Ralmetra.Core.Api3.Personalization.Client;
using Ralmetra.Core.Api3.Reviews.Client;
using Ralmetra.Core.Api3.Reviews.Interfaces;
using Ralmetra.Core.Api3.Reviews.Results;
using Ralmetra.Core.Api3.Search;
using Ralmetra.Core.Api3.Search.Client;

namespace Ralmetra.Tests.Parts.Api3
{
    [TestFixture]
    public class Api3ClientsTests
    {
        private readonly HttpClient http = new HttpClient();

        [OneTimeTearDown]
        public void TearDown() => http.Dispose();

        [Test]
        public async Task AvailableFormats_GetsEbookFormatsOfSortedIds()
        {
            using var server = new LocalHttpServer(_ => (200, "{\"BookFormats\":[{\"Id\":1,\"Retail\":1}],\"Errors\":[]}"));
            IAvailableFormatsClient client = new AvailableFormatsClient(http, new AvailableFormatsClientOptions(server.BaseUrl));

            var responses = await client.GetEbooksAvailableFormats(new long[] { 3, 1 }).ToListAsync();

            Assert.That(server.Requests.Single().Path, Is.EqualTo("/v1/availableformats/ebook"));
            Assert.That(server.Requests.Single().Query["ids"], Is.EqualTo("1,3"));
            Assert.That(responses.Single().IsSuccess, Is.True);
            Assert.That(responses.Single().BookFormats.Single().Retail, Is.EqualTo(AvailableFormat.Ebook));
        }

        [Test]
        public async Task AvailableFormats_FailedRequest_GivesResultWithErrors()
        {
            using var server = new LocalHttpServer(_ => (500, ""));
            IAvailableFormatsClient client = new AvailableFormatsClient(http, new AvailableFormatsClientOptions(server.BaseUrl));

            var response = (await client.GetEbooksAvailableFormats(new long[] { 1 }).ToListAsync()).Single();

            Assert.That(response.IsSuccess, Is.False);
            Assert.That(response.BookFormats, Is.Empty);
        }

        [Test]
        public async Task Personalization_GetsAnonymousLists()
        {
            using var server = new LocalHttpServer(_ => (200, "{\"status\":0,\"lists\":[{\"title\":\"Top\",\"books\":[{\"id\":1,\"url\":\"https://books.example/1\",\"t\":\"Lalka\"}]}]}"));
            IAsyncPersonalizedListRetriever client = new PersonalizationClient(http, server.BaseUrl);

            var content = await client.GetAnonymousContentAsync(300);

            Assert.That(server.Requests.Single().Path, Is.EqualTo("/v1/anonymouslists"));
            Assert.That(server.Requests.Single().Query["img"], Is.EqualTo("300"));
            Assert.That(content.Lists.Single().Books.Single().Title, Is.EqualTo("Lalka"));
        }

        [Test]
        public async Task Personalization_Status555_GivesMaintenance()
        {
            using var server = new LocalHttpServer(_ => (555, "back soon"));
            IAsyncPersonalizedListRetriever client = new PersonalizationClient(http, server.BaseUrl);

            var content = await client.GetAnonymousContentAsync(300);

            Assert.That(content.Status, Is.EqualTo(PersonalContentStatus.Maintenance));
            Assert.That(content.Message, Is.EqualTo("back soon"));
        }

        [Test]
        public void Reviews_GetsReviewOfBookSignedWithUserAndApiKey()
        {
            using var server = new LocalHttpServer(_ => (200, "{\"status\":0,\"review\":{\"Id\":\"6f1c1a54-7f5e-4a51-9d39-1b2a8f0f7e11\",\"Content\":\"Great\"}}"));
            IReviewApi client = new ReviewsClient(http, new ReviewsClientData(server.BaseUrl, "secret", "anna", "pass"));

            var result = client.GetReview(42);

            var request = server.Requests.Single();
            Assert.That(request.Path + "?bookid=" + request.Query["bookid"], Is.EqualTo("/v1/reviews?bookid=42"));
            Assert.That(request.Headers["Authorization"], Is.EqualTo("Basic YW5uYTpwYXNz"));
            Assert.That(request.Headers["X-API-Key"], Is.Not.Empty);
            Assert.That(result.Status, Is.EqualTo(ResultStatus.Success));
            Assert.That(result.Review.Content, Is.EqualTo("Great"));
        }

        [Test]
        public void Reviews_Status555_GivesServerMaintenance()
        {
            using var server = new LocalHttpServer(_ => (555, "back soon"));
            IReviewApi client = new ReviewsClient(http, new ReviewsClientData(server.BaseUrl, "secret", "anna", "pass"));

            var result = client.GetReview(42);

            Assert.That(result.Status, Is.EqualTo(ResultStatus.ServerMaintenance));
            Assert.That(result.ErrorMessage, Is.EqualTo("back soon"));
        }

        [Test]
        public async Task Search_SendsPhraseAndLimit_ReadsBooks()
        {
            using var server = new LocalHttpServer(_ => (200, "{\"status\":0,\"books\":[{\"id\":1,\"url\":\"https://books.example/1\",\"t\":\"Lalka\"}],\"authors\":[]}"));
            IAsyncMultiSearchApi client = new SearchClient(http, server.BaseUrl);

            var result = await client.SearchAsync(new SearchRequest { SearchPhrase = "lalka prus", Limit = 5 });

            var request = server.Requests.Single();
            Assert.That(request.Path, Is.EqualTo("/v1/search"));
            Assert.That(request.Query["SearchPhrase"], Is.EqualTo("lalka prus"));
            Assert.That(request.Query["Limit"], Is.EqualTo("5"));
            Assert.That(result.Books.Single().Title, Is.EqualTo("Lalka"));
        }

        [Test]
        public async Task Search_Status555_GivesMaintenance()
        {
            using var server = new LocalHttpServer(_ => (555, "back soon"));
            IAsyncMultiSearchApi client = new SearchClient(http, server.BaseUrl);

            var result = await client.SearchAsync(new SearchRequest { SearchPhrase = "lalka" });

            Assert.That(result.Status, Is.EqualTo(SearchStatus.Maintenance));
            Assert.That(result.Message, Is.EqualTo("back soon"));
        }
    }
}
