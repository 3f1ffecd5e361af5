using Optional;
using Ralmetra.Mobile.Common;
using Ralmetra.Mobile.Common.Data;
using Ralmetra.Mobile.Db.Publications;
using Ralmetra.Mobile.Db.Publications.Models;
using Ralmetra.Mobile.Domain.Publications;

namespace Ralmetra.Tests.Parts.Domain;

/// <summary>
/// Which titles the app shows (Ralmetra.Tests' PublicationAvailabilityServiceTests wait: they sort by
/// another version's ShelfSortOrder values).
/// </summary>
[TestFixture]
public class PublicationAvailabilityServiceTests
{
    private static Mock<IEbook> Ebook(string author = "", bool finished = false)
    {
        var ebook = new Mock<IEbook>();
        ebook.SetupGet(e => e.IsEbook).Returns(true);
        ebook.SetupGet(e => e.Author).Returns(author);
        ebook.SetupGet(e => e.Title).Returns(author);
        ebook.SetupGet(e => e.EndDate).Returns(finished ? DateTimeOffset.Now.Some() : Option.None<DateTimeOffset>());
        return ebook;
    }

    private static Mock<IAudiobook> Audiobook(Option<IEbook> linkedEbook)
    {
        var audiobook = new Mock<IAudiobook>();
        audiobook.SetupGet(a => a.IsAudio).Returns(true);
        audiobook.SetupGet(a => a.LinkedEbook).Returns(linkedEbook);
        return audiobook;
    }

    private static PublicationAvailabilityService Service(bool hideAudiobooks) =>
        new(Mock.Of<IPlatformInfo>(p => p.HideAudiobooks == hideAudiobooks));

    [TestCase(false, 3)]
    [TestCase(true, 2)]
    public void Shelf_ShowsEbooks_AndAudiobooksOnTheirOwnUnlessHidden_NeverTheAudioHalfOfASynchrobook(bool hideAudiobooks, int shown)
    {
        var ebook = Ebook();
        var synchrobookEbook = Ebook();
        var repository = Mock.Of<IPublicationRepository>(r => r.GetAllShelvePublications() == new IPublication[]
        {
            ebook.Object, synchrobookEbook.Object, Audiobook(synchrobookEbook.Object.Some<IEbook>()).Object, Audiobook(Option.None<IEbook>()).Object
        });

        var available = Service(hideAudiobooks).AvailablePublications(repository).ToList();

        Assert.AreEqual(shown, available.Count);
        Assert.IsTrue(available.Take(2).All(p => p.IsEbook));
    }

    [Test]
    public void RecentlyRead_GivesAListenedSynchrobookAsItsEbook_OnceEach_UpToTheCount()
    {
        var ebook = Ebook();
        var other = Ebook();
        var repository = Mock.Of<IPublicationRepository>(r => r.GetAllDownloadedAndAccessedPublications() == new IPublication[]
        {
            Audiobook(ebook.Object.Some<IEbook>()).Object, ebook.Object, other.Object, Ebook().Object
        });

        var recent = Service(false).AvailableRecentlyRead(repository, 2).ToList();

        Assert.That(recent, Is.EqualTo(new IPublication[] { ebook.Object, other.Object }));
        Assert.Throws<ArgumentOutOfRangeException>(() => Service(false).AvailableRecentlyRead(repository, -1));
    }

    [Test]
    public void FilteredAndSorted_ReadAloneKeepsFinishedTitles_OrderedByTheAuthorsLastWord()
    {
        var repository = Mock.Of<IPublicationRepository>(r => r.GetAllShelvePublications() == new IPublication[]
        {
            Ebook("Anna Zet", true).Object, Ebook("Zoe Bee", true).Object, Ebook("Adam Ant").Object
        });

        var shown = Service(false).AvailablePublications(repository, ShelfFilterKind.Read, ShelfSortOrder.ByAuthor);

        Assert.That(shown.Select(p => p.Author), Is.EqualTo(new[] { "Zoe Bee", "Anna Zet" }));
        Assert.Throws<ArgumentOutOfRangeException>(() => Service(false).AvailablePublications(repository, ShelfFilterKind.Read, (ShelfSortOrder)99));
    }
}
