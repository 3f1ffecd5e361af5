using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Mobile.Common;
using Ralmetra.Mobile.Common.Helpers;
using Ralmetra.Mobile.Db.Publications.Models;
using Ralmetra.Mobile.Db.Settings;
using Ralmetra.Mobile.Db.Settings.Models;
using Ralmetra.Mobile.Sync.Publications.Reviews;
using Optional;

namespace Ralmetra.Tests.Parts.Sync
{
    /// <summary>
    /// A review stored by ReviewSyncService through a client from ReviewClientFactory, made from the
    /// stored account and server address, reaches the book service stand-in.
    /// </summary>
    [TestFixture]
    public class ReviewSyncTests
    {
        private ServerAccount _account;
        private string _serverSetting;
        private string _apiKey;

        [SetUp]
        public void SetUp()
        {
            _account = new ServerAccount("review-sync");
            _serverSetting = Environment.GetEnvironmentVariable(AppConstants.ServerSetting);
            _apiKey = Environment.GetEnvironmentVariable("RALMETRA_MOBILE_API_KEY");
            Environment.SetEnvironmentVariable(AppConstants.ServerSetting, _account.BaseUrl);
            Environment.SetEnvironmentVariable("RALMETRA_MOBILE_API_KEY", "review-key");
        }

        [TearDown]
        public void TearDown()
        {
            Environment.SetEnvironmentVariable(AppConstants.ServerSetting, _serverSetting);
            Environment.SetEnvironmentVariable("RALMETRA_MOBILE_API_KEY", _apiKey);
            _account.Dispose();
        }

        [Test]
        public async Task StoredReview_ReachesTheServiceWithTheBooksRating()
        {
            var book = _account.Server.Library.Books.Single();
            var publication = new Publication { RemoteId = book.Id, Version = book.Version, Title = book.Title, RatingValue = 4 };
            _account.RealmFactory.WithRealm(realm => realm.Write(() => realm.Add(publication)));
            _account.RealmFactory.UseRepository((ISettingsRepository s) => s.AppConfig.SaveServerConfig(
                new ServerConfig(_account.Server.Address, _account.Server.Address, DateTimeOffset.Now.AddDays(1))));
            _account.Container.RegisterType<IReviewClientFactory, ReviewClientFactory>();
            var service = new ReviewSyncService(_account.Container);
            var results = EventsHub.EventsStream<ReviewActionResult>().Replay();
            using var connection = results.Connect();

            var requestId = service.StoreReview(book.Id, "Worth it", Option.None<Guid>());
            var result = results.FirstAsync(r => r.Request.RequestId == requestId).ToTask();

            Assert.That(await Task.WhenAny(result, Task.Delay(20_000)), Is.SameAs(result));
            Assert.That(result.Result.IsSuccess, Is.True, result.Result.BackendMessage.ValueOr(""));
            Assert.That(_account.Server.State.Reviews.Select(r => (r.BookId, r.Content, r.Rate)), Is.EqualTo(new[] { (book.Id, "Worth it", (short)4) }));
        }
    }
}
