using System.Collections.Concurrent;
using Ralmetra.Mobile.Domain;

namespace Ralmetra.Tests.Parts.Sync
{
    [TestFixture]
    public class SyncRequestServiceTests
    {
        [Test]
        public void RequestSyncRating_CalledTwiceQuickly_SendsOneRatingsRequestAfterTheDelay()
        {
            var requests = new BlockingCollection<SyncRequest>();
            using var subscription = SyncRequestService.Instance.SyncRequestedStream.Subscribe(requests.Add);

            SyncRequestService.Instance.RequestSyncRating();
            SyncRequestService.Instance.RequestSyncRating();
            var all = SyncRequestService.Instance.RequestSyncAll();

            Assert.IsTrue(requests.TryTake(out var first, TimeSpan.FromSeconds(1)));
            Assert.AreEqual((SyncType.All, all), (first.SyncType, first.RequestId));
            Assert.IsTrue(requests.TryTake(out var ratings, TimeSpan.FromSeconds(8)));
            Assert.AreEqual(SyncType.Ratings, ratings.SyncType);
            Assert.IsFalse(requests.TryTake(out _, TimeSpan.FromSeconds(1)));
        }
    }
}
