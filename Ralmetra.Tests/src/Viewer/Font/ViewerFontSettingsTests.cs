/*
 * Tests ViewerFontSettings, whose CurrentFont reads a stored font name from the reader settings
 * and returns the matching ViewerFont from the font repository. Setting CurrentFont writes the
 * font's family name back. Every test builds a fresh DryIoc container, strict mocks of both
 * repositories and a Realm from a fake config. The application's registrations are applied first,
 * and the test doubles are registered as constants after them. TearDown disposes the Realm before
 * the config behind it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Settings;
using Ralmetra.Mobile.Db.Settings.Models;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.IoC.DryIoc;
using Ralmetra.Mobile.Tests.Utils;
using Ralmetra.Viewer.Font;
using Moq;
using NUnit.Framework;
using Realms;

namespace Ralmetra.Tests.Viewer.Font;

[TestFixture]
public class ViewerFontSettingsTests
{
	/// <summary>
	/// These fields are replaced in SetUp before every test. null! only silences nullable warnings
	/// until then.
	/// </summary>
	private IContainer _container = null!;
	private IRealmFactory _realmFactory = null!;
	private Realm _realm = null!;
	private FakeRealmConfig _fakeRealmConfig = null!;

	private Mock<ISettingsRepository> _settingsRepository = null!;
	private Mock<IViewerFontRepository> _viewerFontRepository = null!;

	[SetUp]
	public void SetUp()
	{
		_container = new DryIocAdapter();
		// A strict mock throws for any member that has no setup. Each test must therefore set up
		// every call CurrentFont makes, such as Reader or GetFonts. SetupAllProperties lets plain
		// properties be stored and read back.
		_settingsRepository = new Mock<ISettingsRepository>(MockBehavior.Strict);
		_settingsRepository.SetupAllProperties();
		_viewerFontRepository = new Mock<IViewerFontRepository>(MockBehavior.Strict);
		_viewerFontRepository.SetupAllProperties();
		_fakeRealmConfig = new FakeRealmConfig();
		_realmFactory = RealmFactory.Create(_fakeRealmConfig);

		// ConfigureContainer registers _realmFactory, so the factory must be created first.
		ConfigureContainer();
		_realm = _realmFactory.GetInstance();
	}

	private void ConfigureContainer()
	{
		IoCContainer.ConfigureContainer(_container);

		_container.RegisterConstant<IRealmFactory>(_realmFactory);
		_container.RegisterConstant<ISettingsWriter>(SettingsWriter.Instance);
		_container.RegisterConstant<ISettingsReader>(SettingsReader.Instance);
		_container.RegisterConstant<ISettingsRepository>(_settingsRepository.Object);
		_container.RegisterConstant<IViewerFontRepository>(_viewerFontRepository.Object);
	}

	[TearDown]
	public void TearDown()
	{
		_realm.Dispose();
		_fakeRealmConfig.Dispose();
	}

	[Test]
	public void CurrentFont_Throws_ArgumentNullException_When_Setting_Null_Value()
	{
		var settings = new ViewerFontSettings(_container);

		// Assert.Throws demands that exact exception type. If the setter reached the strict
		// repository's Reader, which has no setup here, a Moq exception would fail the test.
		Assert.Throws<ArgumentNullException>(() =>
		{
			settings.CurrentFont = null!;
		});
	}

	[Test]
	public void CurrentFont_Returns_Default_ViewerFont_If_Stored_FontName_Does_Not_Match_Any_ViewerFont_FontFamily()
	{
		var readerSettings = new Mock<IReaderSettings>();
		readerSettings.SetupGet(x => x.FontName).Returns("Unknown font");
		_settingsRepository.Setup(x => x.Reader).Returns(readerSettings.Object);

		// Both the font list and the stored name give no match. The getter must still return
		// ViewerFont.Default, even though Default is not in the list.
		_viewerFontRepository.Setup(x => x.GetFonts()).Returns(Enumerable.Empty<ViewerFont>());

		var settings = new ViewerFontSettings(_container);
		ViewerFont currentFont = settings.CurrentFont;

		Assert.AreEqual(ViewerFont.Default, currentFont);
	}

	[Test]
	public void CurrentFont_Returns_ViewerFont_With_Matching_FontFamily()
	{
		var readerSettings = new Mock<IReaderSettings>();
		readerSettings.SetupGet(x => x.FontName).Returns("Matching family font");
		_settingsRepository.Setup(x => x.Reader).Returns(readerSettings.Object);

		// This font's family equals the stored FontName. Because Default comes first in the list,
		// the test shows the lookup matches by family rather than taking the first element.
		ViewerFont matchingFont = ViewerFont.Embedded("Matching family font", "Matching family font", string.Empty).Create();
		var viewerFonts = new List<ViewerFont>
		{
			ViewerFont.Default,
			matchingFont
		};
		_viewerFontRepository.Setup(x => x.GetFonts()).Returns(viewerFonts);

		var settings = new ViewerFontSettings(_container);
		ViewerFont currentFont = settings.CurrentFont;

		Assert.AreEqual(matchingFont, currentFont);
	}

	[Test]
	public void Getting_CurrentFont_Uses_Stored_FontName_From_Reader_Settings()
	{
		var readerSettings = new Mock<IReaderSettings>();
		readerSettings.SetupGet(x => x.FontName).Returns("Matching family font");
		_settingsRepository.Setup(x => x.Reader).Returns(readerSettings.Object);

		ViewerFont matchingFont = ViewerFont.Embedded("Matching family font", "Matching family font", string.Empty).Create();
		var viewerFonts = new List<ViewerFont>
		{
			ViewerFont.Default,
			matchingFont
		};
		_viewerFontRepository.Setup(x => x.GetFonts()).Returns(viewerFonts);

		var settings = new ViewerFontSettings(_container);
		ViewerFont currentFont = settings.CurrentFont;

		Assert.Multiple(() =>
		{
			// Times.Once means one read of CurrentFont must read FontName exactly once.
			readerSettings.VerifyGet(x => x.FontName, Times.Once);
			Assert.AreEqual(matchingFont, currentFont);
		});
	}

	[Test]
	public void Setting_CurrentFont_Stores_Its_FamilyName_In_Reader_Settings()
	{
		var readerSettings = new Mock<IReaderSettings>();
		// Only Reader is set up. GetFonts has no setup on the strict font repository, so the
		// setter must not call it. UpdateFont needs no setup because readerSettings is a loose
		// mock.
		_settingsRepository.Setup(x => x.Reader).Returns(readerSettings.Object);

		var settings = new ViewerFontSettings(_container);
		settings.CurrentFont = ViewerFont.Default;

		readerSettings.Verify(x => x.UpdateFont(ViewerFont.Default.FamilyName), Times.Once);
	}
}
