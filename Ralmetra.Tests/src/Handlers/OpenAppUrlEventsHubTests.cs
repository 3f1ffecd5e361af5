/*
 * Tests OpenAppUrlEventsHub, which hands published URLs to subscribers of its events stream.
 * Together the tests fix its delivery rules. A URL reaches every subscriber present when it is
 * published. A URL published with no subscriber is held and handed to the first later subscriber,
 * and once delivered it is not replayed to anyone who subscribes afterwards. Assertions run right
 * after Publish or Subscribe, so delivery must happen synchronously on the calling thread. Each
 * subscription uses Take(1) and is disposed by its using block.
 */
using System;
using System.Reactive.Linq;

using Ralmetra.Handlers;
using Ralmetra.Mobile.Tests.Utils;

using NUnit.Framework;

namespace Ralmetra.Tests.Handlers
{
	[TestFixture]
	public class OpenAppUrlEventsHubTests
	{
		[Test]
		public void VerifyThatIOpenAppUrlEventsHubHasNullGuards()
		{
			// Requires null guards on every constructor and every public method of the hub type.
			NullGuardUtils.AssertNullGuardOnAllConstructors(typeof(OpenAppUrlEventsHub));
			NullGuardUtils.AssertNullGuardOnAllPublicMethods(typeof(OpenAppUrlEventsHub));
		}

		[Test]
		public void Publish_PushesValueOnEventsStream()
		{
			// Arrange.
			var sut = new OpenAppUrlEventsHub();
			bool wasPublished = false;

			// Act && Assert.
			using (sut.EventsStream().Take(1).Subscribe(_ => wasPublished = true))
			{
				// The flag is read straight after Publish, so the value has to reach the
				// subscriber before Publish returns.
				sut.Publish("some url");

				Assert.IsTrue(wasPublished);
			}
		}

		[Test]
		public void EventsStream_PublishesEventEvenIfSubscriberSubscribesAfterPublication()
		{
			// Arrange.
			var sut = new OpenAppUrlEventsHub();
			// There is no subscriber yet, so the hub has to keep this URL until someone
			// subscribes.
			sut.Publish("some url");
			bool wasPublished = false;

			// Act && Assert.
			using (sut.EventsStream().Take(1).Subscribe(_ => wasPublished = true))
			{
				// Nothing is published after subscribing, so the held URL must be pushed during
				// Subscribe itself.
				Assert.IsTrue(wasPublished);
			}
		}

		[Test]
		public void EventsStream_PublishesEventToOnlyOneSubscriber_SubscribersAreRegisteredAfterPublication()
		{
			// Arrange.
			var sut = new OpenAppUrlEventsHub();
			sut.Publish("some url");
			bool firstSubscriber = false;
			bool secondSubscriber;

			// Act && Assert.
			using (sut.EventsStream().Take(1).Subscribe(_ => firstSubscriber = true))
			{
				secondSubscriber = false;
				// The held URL already went to the first subscriber, so this second one must get
				// nothing.
				using (sut.EventsStream().Take(1).Subscribe(_ => secondSubscriber = true))
				{
					Assert.IsTrue(firstSubscriber);
					Assert.IsFalse(secondSubscriber);
				}
			}
		}

		[Test]
		public void EventsStream_PublishesEventToBothSubscribers_SubscribersAreRegisteredBeforePublication()
		{
			// Arrange.
			var sut = new OpenAppUrlEventsHub();
			bool firstSubscriber = false;
			bool secondSubscriber;

			// Act && Assert.
			using (sut.EventsStream().Take(1).Subscribe(_ => firstSubscriber = true))
			{
				secondSubscriber = false;
				using (sut.EventsStream().Take(1).Subscribe(_ => secondSubscriber = true))
				{
					// Both subscriptions are live when this runs, so each one receives the URL.
					sut.Publish("some url");
					Assert.IsTrue(firstSubscriber);
					Assert.IsTrue(secondSubscriber);
				}
			}
		}

		[Test]
		public void EventsStream_PublishesEventToFirstSubscriber_SecondSubscriberIsRegisteredAfterPublication()
		{
			// Arrange.
			var sut = new OpenAppUrlEventsHub();
			bool firstSubscriber = false;
			bool secondSubscriber;

			// Act && Assert.
			using (sut.EventsStream().Take(1).Subscribe(_ => firstSubscriber = true))
			{
				sut.Publish("some url");

				secondSubscriber = false;
				// The first subscriber was present at publish and received the URL, so nothing is
				// kept for a subscriber that arrives afterwards.
				using (sut.EventsStream().Take(1).Subscribe(_ => secondSubscriber = true))
				{
					Assert.IsTrue(firstSubscriber);
					Assert.IsFalse(secondSubscriber);
				}
			}
		}
	}
}
