/*
 * Tests ViewerAudioIconService, which is built from a mocked IRealmFactory and returns an optional
 * icon name for an optional ebook id. Each test gets a Realm opened from a new FakeRealmConfig in
 * SetUp and closed in TearDown. Helpers build strict IEbook mocks and check for the
 * "ic_headphones" and "ic_tts" icon names.
 */
using System;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Publications;
using Ralmetra.Mobile.Db.Publications.Models;
using Ralmetra.Mobile.Db.Unlimited;
using Ralmetra.Mobile.Db.Unlimited.Models;
using Ralmetra.Mobile.Tests.Utils;
using Ralmetra.Viewer;
using Moq;
using NUnit.Framework;
using Optional;
using Realms;

namespace Ralmetra.Tests.Viewer;

[TestFixture]
public class ViewerAudioIconServiceTests
{
	private Mock<IRealmFactory> _realmFactory;
	private Mock<IPublicationRepository> _publicationRepository;
	private Mock<IUnlimitedInfoRepository> _unlimitedInfoRepository;
	private Mock<IUnlimitedInfo> _unlimitedInfo;
	/// <summary>
	/// Opened per test from that test's FakeRealmConfig and disposed in TearDown.
	/// </summary>
	private Realm _realm;
	private FakeRealmConfig _fakeRealmConfig;

	[SetUp]
	public void SetUp()
	{
		_fakeRealmConfig = new FakeRealmConfig();
		_realm = Realm.GetInstance(_fakeRealmConfig.RealmConfiguration);
		_realmFactory = new Mock<IRealmFactory>();
	}

	[TearDown]
	public void TearDown()
	{
		// The Realm is closed before its configuration is disposed, so the configuration outlives
		// every use of the instance.
		_realm.Dispose();

		_fakeRealmConfig.Dispose();
	}

	[Test]
	public void VerifyThatViewerAudioIconServiceNullGuards()
	{
		NullGuardUtils.AssertNullGuardOnAllConstructors(typeof(ViewerAudioIconService));
	}
	
	[Test]
	public void IconForAvailableAudioFormat_ReturnsNoIcon_EbookIdIsNone()
	{
		// With no ebook id the service must return an empty option.
		Assert.IsFalse(CreateSut().IconForAvailableAudioFormat(Option.None<Guid>()).HasValue);
	}

	private static void AssertIsAudioIcon(Option<string> result)
	{
		result.AssertHasValue("ic_headphones");
	}

	private static void AssertIsTtsIcon(Option<string> result)
	{
		result.AssertHasValue("ic_tts");
	}

	private static Mock<IEbook> CreateEbookWithoutAudio()
	{
		var result = CreateNotLocalEbook();
		result.Setup(x => x.LinkedAudiobook).Returns(Option.None<IAudiobook>());

		return result;
	}

	private static Mock<IEbook> CreateNotLocalEbook()
	{
		// Strict behaviour makes reading any member without a setup throw, so only the properties
		// set up here, plus any a caller adds, may be read.
		var result = new Mock<IEbook>(MockBehavior.Strict);
		result.Setup(x => x.IsSample).Returns(false);
		result.Setup(x => x.IsManual).Returns(false);
		result.Setup(x => x.IsLocalOnly).Returns(false);

		return result;
	}

	private ViewerAudioIconService CreateSut()
	{
		return new ViewerAudioIconService(_realmFactory.Object);
	}

	/// <summary>
	/// Hands the per-test Realm to the callback and returns the callback's icon result.
	/// </summary>
	private Option<string> InvokeWithRealm(Func<Realm, Option<string>> action)
	{
		return action(_realm);
	}
}
