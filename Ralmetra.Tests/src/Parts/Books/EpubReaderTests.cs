using System.Text;
using Ralmetra.Core.Epub.Reader;
using Ralmetra.Core.Epub.Reader.Container;
using Ralmetra.Core.Epub.Reader.Search;

namespace Ralmetra.Tests.Parts.Books
{
    [TestFixture]
    public class EpubReaderTests
    {
        private static int ByteOffset(int chapter, string word) =>
            Encoding.UTF8.GetByteCount(TestEpub.Chapter(chapter).Substring(0, TestEpub.Chapter(chapter).IndexOf(word)));

        [Test]
        public void Process_Chapter_WrapsEveryWordWithItsFileOffset()
        {
            using var epub = new EpubContainer(new SimpleReaderBook(TestEpub.Create()));
            var chapter = epub.GetToc()[1];

            var state = new ProcessState();

            var result = new StandardChapterProcessor<SimpleProcessedChapter>()
                .Process(new ProcessorArgs(chapter, epub), state, new HTMLParserFactory());

            Assert.That(result.TotalWordsCount, Is.EqualTo(5));
            Assert.That(result.ContentParts.Head, Does.Contain("<head>"));
            StringAssert.Contains($"<w fp='{ByteOffset(1, "lighthouse")}'>lighthouse</w>", state.BodyContent.ToString());
            StringAssert.Contains($"<w fp='{ByteOffset(1, "waits")}'>waits.</w>", state.BodyContent.ToString());
        }

        [Test]
        public void Link_WithAnAnchor_LeadsToItsChapter()
        {
            using var epub = new EpubContainer(new SimpleReaderBook(TestEpub.Create()));

            var target = epub.GetChapterByRelativePath(epub.GetToc()[0], "c2.xhtml#end");

            Assert.That(target?.ZipPath, Is.EqualTo("OEBPS/c2.xhtml"));
        }

        [Test]
        public void GoToPage_FirstPageOfAChapter_OpensThatChapter()
        {
            using var epub = new EpubContainer(new SimpleReaderBook(TestEpub.Create()), PageEstimation.Dynamic);
            var second = epub.GetToc()[1];

            var chapter = epub.Estimator.GetChapterForPage(epub.Estimator.GetChapterStartPage(second));

            Assert.That(chapter.ZipPath, Is.EqualTo(second.ZipPath));
        }

        [Test]
        public void Search_Phrase_FindsItInItsChapterAtItsOffset()
        {
            using var epub = new EpubContainer(new SimpleReaderBook(TestEpub.Create()));
            var finder = new EpubTextFinder(epub);
            var hit = new TaskCompletionSource<FoundMatch>();
            finder.OnSearchHit += m => hit.TrySetResult(m);
            finder.OnSearchEnd += _ => hit.TrySetResult(null);

            finder.Search("story", 1);

            Assert.That(hit.Task.Wait(5000), Is.True);
            Assert.That(hit.Task.Result.FoundIn.ZipPath, Is.EqualTo("OEBPS/c2.xhtml"));
            Assert.That(hit.Task.Result.Offset, Is.EqualTo(ByteOffset(2, "story")));
        }
    }
}
