/*
 * Tests ViewerFontPreviewGenerator with strict mocks of the font file service, the font repository
 * and the preview image generator, all registered in a DryIoc container alongside a Realm factory
 * built from a FakeRealmConfig. The single test checks that passing a null viewer font is rejected
 * with ArgumentNullException.
 */
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Font;
using Ralmetra.Mobile.Db.Font.Models;
using Ralmetra.Mobile.Tests.Utils;
using Ralmetra.Viewer.Font;
using Ralmetra.Viewer.Font.TTF;
using Moq;
using NUnit.Framework;
using Realms;
using System;

namespace Ralmetra.Tests.Viewer.Font;

[TestFixture]
public class ViewerFontPreviewGeneratorTests
{
    /// <summary>
    /// Qualified through Mobile.IoC because this file has no using directive for that namespace.
    /// </summary>
    private Mobile.IoC.IContainer _container = null!;
    private IRealmFactory _realmFactory = null!;
    private Realm _realm = null!;
    private FakeRealmConfig _fakeRealmConfig = null!;

    private Mock<IFontFileService> _fontFileService = null!;
    private Mock<IFontRepository> _fontRepository = null!;
    private Mock<ITtfPreviewImageGenerator> _ttfPreviewImageGenerator = null!;

    [SetUp]
    public void SetUp()
    {
        _container = new Mobile.IoC.DryIoc.DryIocAdapter();

        // Strict mocks throw on any call that has no setup, and none is set up here. If the
        // generator called one of these services before checking its argument, the test would get
        // Moq's exception instead of ArgumentNullException.
        _fontFileService = new Mock<IFontFileService>(MockBehavior.Strict);
        _fontFileService.SetupAllProperties();

        _fontRepository = new Mock<IFontRepository>(MockBehavior.Strict);
        _fontRepository.SetupAllProperties();

        _ttfPreviewImageGenerator = new Mock<ITtfPreviewImageGenerator>(MockBehavior.Strict);
        _ttfPreviewImageGenerator.SetupAllProperties();

        _fakeRealmConfig = new FakeRealmConfig();
        _realmFactory = RealmFactory.Create(_fakeRealmConfig);

        ConfigureContainer();

        // The Realm is opened after the container is configured. It is held only so TearDown can
        // close it.
        _realm = _realmFactory.GetInstance();
    }

    private void ConfigureContainer()
    {
        Mobile.IoC.IoCContainer.ConfigureContainer(_container);

        _container.RegisterConstant(_realmFactory);
        _container.RegisterConstant(_fontFileService.Object);
        _container.RegisterConstant(_fontRepository.Object);
        _container.RegisterConstant(_ttfPreviewImageGenerator.Object);
    }

    [TearDown]
    public void TearDown()
    {
        _realm.Dispose();
        _fakeRealmConfig.Dispose();
    }

    [Test]
    public void UpdateImagePreview_Throws_ArgumentNullException_When_ViewerFont_Is_Null()
    {
        var generator = new ViewerFontPreviewGenerator(_container);

        // The null-forgiving operator only quiets the nullable warning; null is still passed at
        // run time.
        Assert.Throws<ArgumentNullException>(() => generator.UpdateImagePreview(null!));
    }
}
