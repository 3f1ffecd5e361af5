using Microsoft.Maui.Controls;
using Optional;
using Optional.Unsafe;
using Prism.Navigation;
using Ralmetra.Mobile.Common.Data;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Publications;
using Ralmetra.Mobile.Db.Publications.Models;
using Ralmetra.Mobile.Db.Samples.Models;
using Ralmetra.Mobile.Db.Unlimited;
using Ralmetra.Mobile.Domain.Publications;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.UI;
using Ralmetra.Shelf.Publication.PresentationMode;

namespace Ralmetra.Tests.Parts.App;

/// <summary>
/// The read-or-listen choice of a synchrobook, on its page as the container builds it, after
/// BookshelfTests' start and full sync against the book service stand-in.
/// </summary>
public class PresentationModeTests
{
    private readonly BookshelfTests _started = new BookshelfTests();

    [SetUp]
    public void SetUp()
    {
        UiThread.Install();
        _started.SetUp();
    }

    /// <summary>
    /// The synchrobook is stored through the UI thread's realm (RealmHolder), which the view model
    /// reads; it is taken off it here (RealmHolder keeps the realm of the process's first start).
    /// </summary>
    [TearDown]
    public void TearDown()
    {
        var publications = IoCContainer.Instance.Resolve<IRealmFactory>().GetRealmRepository<IPublicationRemoveRepository>(RealmHolder.Instance);
        foreach (var publication in publications.GetAllPublications().Where(p => p.RemoteId == 10 || p.RemoteId == 11).ToList())
        {
            publications.DeletePublication(publication);
        }

        _started.TearDown();
    }

    /// <summary>What the platform's open workflow does: here it notes where it went.</summary>
    private sealed class NotedOpenWorkflow : OpenWorkflow
    {
        public NotedOpenWorkflow(IContainer container) : base(container)
        {
        }

        public string Opened { get; private set; } = string.Empty;

        protected override void ShowError(string title, string msg) => Opened = msg;

        protected override void NavigateToReader(IEbook ebook) => Opened = "reader";

        protected override void NavigateToReader(ISample sample) => Opened = "sample";

        protected override void NavigateToPlayer(IPublication publication) => Opened = "player";
    }

    [Test]
    public void ChoosingListen_ForASynchrobook_StoresTheMode_AndTheTitleThenOpensInThePlayer()
    {
        var container = IoCContainer.Instance;
        var navigation = new Mock<INativeNavigationService>();
        container.RegisterConstant(navigation.Object);
        var realmFactory = container.Resolve<IRealmFactory>();
        var realm = RealmHolder.Instance;
        var ebook = new Ralmetra.Mobile.Db.Publications.Models.Publication { Title = "Dune", RemoteId = 10, ContentTypeValue = (int)ContentType.EBook };
        var audiobook = new Ralmetra.Mobile.Db.Publications.Models.Publication { Title = "Dune", RemoteId = 11, ContentTypeValue = (int)ContentType.Audio };
        realm.Write(() =>
        {
            realm.Add(ebook);
            realm.Add(audiobook);
        });
        ((IEbook)ebook).UpdateLinkedAudiobook(audiobook);
        ((IAudiobook)audiobook).UpdateLinkedEbook(ebook);

        var page = container.Resolve<Page>(Ralmetra.Constants.Views.ChoosePresentationModeView);
        var choice = (ChoosePresentationModeViewModel)page.BindingContext;
        choice.Initialize(new NavigationParameters { { "ChoosePresentationMode", ChoosePresentationMode.FromLocalSynchrobook(10, 11) } });
        Assert.AreEqual("Dune", choice.Title);
        choice.ChooseAudioModeCommand.Execute(null);

        navigation.Verify(n => n.NavigateToPlayer(ebook.LocalId, false, true, false, false));
        var stored = realmFactory.GetRealmRepository<IPublicationRepository>(realm).GetPublicationByRemoteId(10).ValueOrFailure();
        Assert.AreEqual(Ralmetra.Mobile.Common.Data.PresentationMode.Audio, stored.PresentationMode);
        var workflow = new NotedOpenWorkflow(container);
        var unlimitedInfo = realmFactory.UseRepository((IUnlimitedInfoRepository unlimited) => unlimited.GetCurrent());
        Assert.IsTrue(workflow.TryOpen(stored, unlimitedInfo, true));
        Assert.AreEqual("player", workflow.Opened);
    }
}

/// <summary>
/// The mode chosen for a title not yet on the device, kept over a Realm database.
/// </summary>
public class PresentationFormatTests
{
    [Test]
    public void StoreFormOfPresentation_KeepsOneRecordPerPairOfIds_WithTheLastChoice()
    {
        var config = new Realms.RealmConfiguration(Path.Combine(Path.GetTempPath(), $"{Guid.NewGuid()}.realm"));
        IoCContainer.ConfigureContainer(new Ralmetra.Mobile.IoC.DryIoc.DryIocAdapter());
        Ralmetra.Mobile.Db.MobileDbModuleConfiguration.ConfigureContainer(IoCContainer.Instance);
        IoCContainer.Instance.RegisterConstant(Mock.Of<IPublicationFileService>());
        var realms = RealmFactory.Create(Mock.Of<IRealmConfig>(c => c.RealmConfiguration == config));
        try
        {
            realms.UseRepository((IPublicationWriteRepository publications) =>
            {
                publications.StoreFormOfPresentation(Ralmetra.Mobile.Common.Data.PresentationMode.Audio, Option.Some(10L), Option.Some(11L));
                publications.StoreFormOfPresentation(Ralmetra.Mobile.Common.Data.PresentationMode.Ebook, Option.Some(10L), Option.Some(11L));
                publications.StoreFormOfPresentation(Ralmetra.Mobile.Common.Data.PresentationMode.Audio, Option.None<long>(), Option.Some(11L));
            });

            var formats = realms.WithRealm(realm => realm.All<PresentationFormat>().ToList()
                .Select(f => (f.EbookRemoteId, f.AudioRemoteId, f.PresentationMode)).ToList());
            CollectionAssert.AreEquivalent(new[]
            {
                (Option.Some(10L), Option.Some(11L), Option.Some(Ralmetra.Mobile.Common.Data.PresentationMode.Ebook)),
                (Option.None<long>(), Option.Some(11L), Option.Some(Ralmetra.Mobile.Common.Data.PresentationMode.Audio)),
            }, formats);
        }
        finally
        {
            Realms.Realm.DeleteRealm(config);
        }
    }
}
