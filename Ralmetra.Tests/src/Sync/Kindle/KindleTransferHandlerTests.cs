/*
 * Tests for KindleTransferHandler. One test checks that HandleTransfer rejects a null request. The
 * others check that TransferInProgressStream reports true once a transfer starts. They also check
 * that it reports false after KindleSyncEvents.TransferFinished is published with the request's
 * Guid. The Skip counts in these tests show that the stream emits an earlier value before the one
 * each test inspects.
 */
using Ralmetra.Core.Utils.Client;
using Ralmetra.Kindle.Domain;
using Ralmetra.Kindle.Sync;
using Ralmetra.Kindle.Sync.Errors;
using Ralmetra.Kindle.Sync.Events;
using NUnit.Framework;
using Optional;
using System.Reactive.Linq;

namespace Ralmetra.Tests.Sync.Kindle
{
    [TestFixture]
    public class KindleTransferHandlerTests
    {
        private readonly IScheduleProvider _scheduleProvider = ImmediateScheduleProvider.Instance;

        [SetUp]
        public void SetUp()
        {
            // Runs before each test so the Rx extensions use the immediate scheduler. The
            // subscriptions then see values during HandleTransfer and Publish, before the
            // assertions.
            System.Reactive.Linq.ObservableExtensions.Init(_scheduleProvider, true);
        }

        [Test]
        public void HandleTransfer_WhenRequestIsNull_ThrowsArgumentNullException()
        {
            var sut = new KindleTransferHandler();

            Assert.Throws<ArgumentNullException>(() =>
                sut.HandleTransfer(null));
        }

        [Test]
        public void HandleTransfer_WhenCalled_PublishesTrueOnTransferInProgressStream()
        {
            // Starts as None, so if the stream never emits, the Match below fails the test instead
            // of passing silently.
            var inProgressOrNone = Option.None<bool>();
            var sut = new KindleTransferHandler();
            sut
                .TransferInProgressStream
                .Skip(1)
                .Take(1)
                .ObserveOn(_scheduleProvider.Immediate)
                .Subscribe(inProgress =>
                {
                    inProgressOrNone = Option.Some(inProgress);
                });
            // Empty ID lists are enough, since the test checks only the in-progress flag, not what
            // is transferred.
            var request = KindleTransferRequest.DownloadAndDelete(
                Enumerable.Empty<long>(),
                Enumerable.Empty<long>());

            sut.HandleTransfer(request);

            // Some(value) is asserted true, and None fails with a message.
            inProgressOrNone.Match(
                Assert.IsTrue,
                () =>
                {
                    Assert.Fail("inProgressOrNone is not set");
                }
            );
        }

        [Test]
        public void HandleTransfer_WhenTransferFinishedEventIsReceived_PublishesFalseOnTransferInProgressStream()
        {
            var guid = Guid.NewGuid();
            var inProgressOrNone = Option.None<bool>();
            var sut = new KindleTransferHandler();
            sut
                .TransferInProgressStream
                .Skip(2)
                .Take(1)
                .ObserveOn(_scheduleProvider.Immediate)
                .Subscribe(inProgress =>
                {
                    inProgressOrNone = Option.Some(inProgress);
                });
            // This overload carries the Guid, so the TransferFinished event published below can be
            // matched to this request.
            var request = KindleTransferRequest.DownloadAndDelete(
                guid,
                Enumerable.Empty<long>(),
                Enumerable.Empty<long>());

            sut.HandleTransfer(request);
            // A successful finish for the same Guid, with no KindleTransferError.
            KindleSyncEvents.TransferFinished.Publish(Option.Some<Guid, KindleTransferError>(guid));

            inProgressOrNone.Match(
                Assert.IsFalse,
                () =>
                {
                    Assert.Fail("inProgressOrNone is not set");
                }
            );
        }
    }
}
