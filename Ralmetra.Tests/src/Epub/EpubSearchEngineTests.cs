/*
 * Unit tests for EpubSearchEngine.SearchInChapter, which takes a chapter, its raw HTML and a
 * search phrase and yields matches carrying FilePosition, FoundPhrase and Length. Each test wraps
 * a sentence in "<BODY><p>…</p></BODY>", builds a fresh engine and a strict chapter mock, and
 * materialises the results with ToList before checking the count, positions or matched text.
 * Expected positions are not hard-coded. They come from running the production
 * ChapterProcessor.WrapText over the same sentence, with the UTF-8 byte length of the opening tags
 * as the start offset, so the tests check that the engine's offsets agree with the ones the
 * processor writes.
 */
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Net.Http;
using System.Resources;
using System.Text;
using Ralmetra.Core.Epub.Reader;
using Ralmetra.Core.Epub.Reader.Container;
using Ralmetra.Epub;
using Ralmetra.Epub.ProcessedContent;
using Ralmetra.Mobile.Db.Settings;
using Ralmetra.Mobile.Db.Settings.Models;
using Ralmetra.Mobile.IoC;
using Majestic12;
using Moq;
using NUnit.Framework;
using ChapterProcessor = Ralmetra.Epub.ProcessedContent.ChapterProcessor;


namespace Ralmetra.Tests.Epub;

[TestFixture]
public class EpubSearchEngineTests
{
    #region Fields

    /// <summary>
    /// Prefix for every tested chapter. Its UTF-8 byte count (9, all ASCII) is the start offset
    /// given to WrapText, so expected positions count from the start of the wrapped HTML rather
    /// than from the start of the sentence.
    /// </summary>
    private const string HTMLOpenTags = "<BODY><p>";
    /// <summary>
    /// Appended after the sentence, past every match, so it does not shift any expected position.
    /// </summary>
    private const string HTMLCloseTags = "</p></BODY>";
    private Mock<ISettingsReader> _settingsReader;
    private Mock<IReaderSettings> _readerSettings;
    private Mock<IAccountSettings> _accountSettings;
    /// <summary>
    /// Passed as the content service to every engine that CreateSut builds; these tests hand the
    /// chapter HTML to SearchInChapter directly.
    /// </summary>
    private Mock<IEpubContentService> _epubContentService;
    private IContainer _container;

    #endregion



    #region Methods

    [Test]
    public void SearchInChapter_ThrowsANException_WhenChapterIsNull()
    {
        var testedText = "Hierarchia potrzeb według Maslowa, przedstawiona w formie piramidy, u podstaw której znalazły się potrzeby najbardziej podstawowe.";
        var searchText = "Maslowa";
        var sut = CreateSut();

        // ToList forces enumeration, so an argument check that runs lazily inside an iterator
        // still throws within the Assert.Throws lambda.
        Assert.Throws<ArgumentNullException>(() => sut.SearchInChapter(null, WrappedWithHTML(testedText), searchText, CancellationToken.None).ToList());
    }


    [Test]
    public void SearchInChapter_ThrowsANE_WhenRawChapterContentIsNull()
    {
        var chapter = CreateEpubChapter();
        var searchText = "Maslowa";
        var sut = CreateSut();

        // Null content must be rejected even though the chapter mock itself is usable (only Title
        // is set up on it).
        Assert.Throws<ArgumentNullException>(() => sut.SearchInChapter(chapter.Object, null, searchText, CancellationToken.None).ToList());
    }


    [Test]
    public void SearchInChapter_ThrowsANException_WhenSearchTextIsNull()
    {
        var testedText = "Hierarchia potrzeb według Maslowa, przedstawiona w formie piramidy, u podstaw której znalazły się potrzeby najbardziej podstawowe.";
        var chapter = CreateEpubChapter();
        var sut = CreateSut();

        // The null phrase is checked apart from a null chapter and null content; as above, ToList
        // makes the enumeration run inside the lambda.
        Assert.Throws<ArgumentNullException>(() => sut.SearchInChapter(chapter.Object, WrappedWithHTML(testedText), null, CancellationToken.None).ToList());
    }

    [Test]
    public void SearchInChapter_NoProduceResults_ForWordWhichDoesNotOccurInText()
    {
        // "&#160;" is left as an entity inside the HTML string, so the engine must handle
        // entity-encoded non-breaking spaces.
        const string testedText = "Hierarchia potrzeb według Maslowa, przedstawiona w&#160;formie piramidy, u&#160;podstaw której znalazły się potrzeby najbardziej podstawowe.";
        // "test" occurs nowhere, not even inside a word, so an empty list (not null) is expected.
        const string searchText = "test";
        EpubSearchEngine sut = CreateSut();
        Mock<IChapter> chapter = CreateEpubChapter();

        var results = sut.SearchInChapter(chapter.Object, WrappedWithHTML(testedText), searchText, CancellationToken.None).ToList();

        Assert.AreEqual(0, results.Count);
    }

    [Test]
    public void SearchInChapter_ProduceResult_ForWholeWord()
    {
        const string testedText = "Hierarchia potrzeb według Maslowa, przedstawiona w&#160;formie piramidy, u&#160;podstaw której znalazły się potrzeby najbardziej podstawowe.";
        // Index 4 selects the fourth fp= entry of the processed text, the one for "Maslowa,"
        // (Hierarchia 1, potrzeb 2, według 3, Maslowa 4).
        var expectedPosition = PositionCalculatedFromChapterProcessor(testedText, 4);
        var searchText = "Maslowa";
        EpubSearchEngine sut = CreateSut();
        Mock<IChapter> chapter = CreateEpubChapter();

        var results = sut.SearchInChapter(chapter.Object, WrappedWithHTML(testedText), searchText, CancellationToken.None).ToList();

        Assert.AreEqual(1, results.Count);
        Assert.AreEqual(expectedPosition, results[0].FilePosition);
    }

    [Test]
    public void SearchInChapter_ProduceResult_BeginningOfWord()
    {
        const string testedText = "Hierarchia potrzeb według Maslowa, przedstawiona w&#160;formie piramidy, u&#160;podstaw której znalazły się potrzeby najbardziej podstawowe.";
        // "zna" is the start of "znalazły", the tenth entry when counted as the tests do (see the
        // position helper).
        var expectedPosition = PositionCalculatedFromChapterProcessor(testedText, 10);
        var searchText = "zna";
        EpubSearchEngine sut = CreateSut();
        Mock<IChapter> chapter = CreateEpubChapter();

        var results = sut.SearchInChapter(chapter.Object, WrappedWithHTML(testedText), searchText, CancellationToken.None).ToList();

        Assert.AreEqual(1, results.Count);
        Assert.AreEqual(expectedPosition, results[0].FilePosition);
    }

    [Test]
    public void SearchInChapter_ProduceResult_EndOfWord()
    {
        const string testedText = "Hierarchia potrzeb według Maslowa, przedstawiona w&#160;formie piramidy, u&#160;podstaw której znalazły się potrzeby najbardziej podstawowe.";
        // "zły" is the tail of "znalazły", yet entry 10 is expected, the same as in the prefix
        // test. So a match inside a word reports the position of the word that contains it, not
        // the offset of the substring.
        var expectedPosition = PositionCalculatedFromChapterProcessor(testedText, 10);
        var searchText = "zły";
        EpubSearchEngine sut = CreateSut();
        Mock<IChapter> chapter = CreateEpubChapter();

        var results = sut.SearchInChapter(chapter.Object, WrappedWithHTML(testedText), searchText, CancellationToken.None).ToList();
        var chapterProcessor = CreateChapterProcessor();
        var sb = new StringBuilder();
        chapterProcessor.WrapText(Encoding.UTF8, testedText, Encoding.UTF8.GetByteCount(HTMLOpenTags), sb, false, true);
        Console.WriteLine(sb.ToString());

        Assert.AreEqual(1, results.Count);
        Assert.AreEqual(expectedPosition, results[0].FilePosition);
    }


    [Test]
    public void SearchInChapter_ProduceMultipleResults_SearchPhraseHowMultipleOccurrences()
    {
        const string testedText = "Hierarchia potrzeb według Maslowa, przedstawiona w&#160;formie piramidy, u&#160;podstaw której znalazły się potrzeby najbardziej podstawowe.";
        // "pot" starts "potrzeb" (entry 2) and "potrzeby" (entry 12). "podstaw" and "podstawowe"
        // begin with "pod" and must not match.
        var expectedPositions = new List<int>() { PositionCalculatedFromChapterProcessor(testedText, 2), PositionCalculatedFromChapterProcessor(testedText, 12) };
        var searchText = "pot";
        EpubSearchEngine sut = CreateSut();
        Mock<IChapter> chapter = CreateEpubChapter();

        var results = sut.SearchInChapter(chapter.Object, WrappedWithHTML(testedText), searchText, CancellationToken.None).ToList();

        Assert.AreEqual(2, results.Count);
        // Compares the i-th result with the i-th expected position, so the engine must return
        // matches in document order.
        results.ForEach((result, i) => Assert.AreEqual(expectedPositions[i], result.FilePosition));
    }

    [Test]
    public void SearchInChapter_ProduceResult_InResultThereIsNonBreakingSpace()
    {
        const string testedText = "Hierarchia potrzeb według Maslowa, przedstawiona w&#160;formie piramidy, u&#160;podstaw której znalazły się potrzeby najbardziej podstawowe.";
        // "for" lies in "formie", right after "w&#160;". Entry 6 is expected, with przedstawiona
        // as 5 and piramidy as 7, so "w&#160;formie" counts as a single entry here.
        var expectedPosition = PositionCalculatedFromChapterProcessor(testedText, 6);
        var searchText = "for";
        EpubSearchEngine sut = CreateSut();
        Mock<IChapter> chapter = CreateEpubChapter();

        var results = sut.SearchInChapter(chapter.Object, WrappedWithHTML(testedText), searchText, CancellationToken.None).ToList();

        Assert.AreEqual(1, results.Count);
        Assert.AreEqual(expectedPosition, results[0].FilePosition);
    }

    [Test]
    public void SearchInChapter_ProduceMultipleResults_InResultThereIsNonBreakingSpace()
    {
        const string testedText = "Hierarchia potrzeb według Maslowa, przedstawiona w&#160;formie piramidy, u&#160;podstaw której znalazły się potrzeby najbardziej podstawowe.";
        // "staw" occurs mid-word in "przedstawiona" (5), in "podstaw" after "u&#160;" (8) and in
        // "podstawowe" (14), and the results must come back in that order.
        var expectedPositions = new List<int>() { PositionCalculatedFromChapterProcessor(testedText, 5), PositionCalculatedFromChapterProcessor(testedText, 8), PositionCalculatedFromChapterProcessor(testedText, 14) };
        var searchText = "staw";
        EpubSearchEngine sut = CreateSut();
        Mock<IChapter> chapter = CreateEpubChapter();

        var results = sut.SearchInChapter(chapter.Object, WrappedWithHTML(testedText), searchText, CancellationToken.None).ToList();

        Assert.AreEqual(3, results.Count);
        results.ForEach((result, i) => Assert.AreEqual(expectedPositions[i], result.FilePosition));
    }

    [Test]
    public void SearchInChapter_ProduceResult_IgnoresShyEncodedInUnicode()
    {
        const string testedText = "Kry\u00ADzys zmu\u00ADsza do od\u00ADpo\u00ADwie\u00ADdzi na py\u00ADta\u00ADnie za\u00ADda\u00ADwa\u00ADne przez ludz\u00ADko\u00ADść od bar\u00ADdzo daw\u00ADna: jak dzia\u00ADłać w\u00A0trud\u00ADnych cza\u00ADsach? Wła\u00ADśnie o\u00A0to kil\u00ADka lat temu za\u00ADpy\u00ADtał pre\u00ADmie\u00ADra pe\u00ADwien pol\u00ADski przed\u00ADsi\u00ADębior\u00ADca: „Jak żyć, pa\u00ADnie pre\u00ADmie\u00ADrze?”. Nie\u00ADwie\u00ADlu zda\u00ADje so\u00ADbie spra\u00ADwę, że trud\u00ADne cza\u00ADsy i\u00A0kry\u00ADzys to\u00ADwa\u00ADrzy\u00ADszą ludz\u00ADko\u00ADści od za\u00ADwsze. W\u00A0za\u00ADsa\u00ADdzie po\u00ADwin\u00ADni\u00ADśmy już przy\u00ADwyk\u00ADnąć do tego, że kry\u00ADzys za\u00ADwsze w\u00A0ko\u00ADńcu nad\u00ADcho\u00ADdzi";
        var expectedPosition = PositionCalculatedFromChapterProcessor(testedText, 12);
        var searchText = "dawna";
        EpubSearchEngine sut = CreateSut();
        Mock<IChapter> chapter = CreateEpubChapter();

        var results = sut.SearchInChapter(chapter.Object, WrappedWithHTML(testedText), searchText, CancellationToken.None).ToList();

        Assert.AreEqual(1, results.Count);
        Assert.AreEqual(expectedPosition, results[0].FilePosition);
    }

    [Test]
    public void SearchInChapter_ProduceResult_IgnoresNbspEncodedInUnicode()
    {
        const string testedText = "Kry\u00ADzys zmu\u00ADsza do od\u00ADpo\u00ADwie\u00ADdzi na py\u00ADta\u00ADnie za\u00ADda\u00ADwa\u00ADne przez ludz\u00ADko\u00ADść od bar\u00ADdzo daw\u00ADna: jak dzia\u00ADłać w\u00A0trud\u00ADnych cza\u00ADsach? Wła\u00ADśnie o\u00A0to kil\u00ADka lat temu za\u00ADpy\u00ADtał pre\u00ADmie\u00ADra pe\u00ADwien pol\u00ADski przed\u00ADsi\u00ADębior\u00ADca: „Jak żyć, pa\u00ADnie pre\u00ADmie\u00ADrze?”. Nie\u00ADwie\u00ADlu zda\u00ADje so\u00ADbie spra\u00ADwę, że trud\u00ADne cza\u00ADsy i\u00A0kry\u00ADzys to\u00ADwa\u00ADrzy\u00ADszą ludz\u00ADko\u00ADści od za\u00ADwsze. W\u00A0za\u00ADsa\u00ADdzie po\u00ADwin\u00ADni\u00ADśmy już przy\u00ADwyk\u00ADnąć do tego, że kry\u00ADzys za\u00ADwsze w\u00A0ko\u00ADńcu nad\u00ADcho\u00ADdzi";
        var expectedPosition = PositionCalculatedFromChapterProcessor(testedText, 16);
        var searchText = "trudny";
        EpubSearchEngine sut = CreateSut();
        Mock<IChapter> chapter = CreateEpubChapter();

        var results = sut.SearchInChapter(chapter.Object, WrappedWithHTML(testedText), searchText, CancellationToken.None).ToList();

        Assert.AreEqual(1, results.Count);
        Assert.AreEqual(expectedPosition, results[0].FilePosition);
    }

    [Test]
    public void SearchInChapter_ProduceResult_DiacriticalSearchPhrase()
    {
        var testedText = "Hierarchia potrzeb według Maslowa, Zażółć gęślą jaźń";
        // Every Polish diacritic is removed from the phrase, including ł to l. Since ł has no
        // Unicode decomposition into l plus a combining mark, this match needs folding beyond
        // stripping combining marks.
        var searchText = "Zazolc gesla jazn";
        EpubSearchEngine sut = CreateSut();
        Mock<IChapter> chapter = CreateEpubChapter();

        var results = sut.SearchInChapter(chapter.Object, WrappedWithHTML(testedText), searchText, CancellationToken.None).ToList();

        Assert.AreEqual(1, results.Count);
    }

    [Test]
    public void SearchInChapter_ProduceResult_DiacriticalSearchPhraseInGerman()
    {
        var testedText = "Die Bedürfnispyramide nach Masłowa";
        // Only ü differs between phrase and text. The "ł" in "Masłowa" lies outside the searched
        // word.
        var searchText = "Bedurfnispyramide";
        EpubSearchEngine sut = CreateSut();
        Mock<IChapter> chapter = CreateEpubChapter();

        var results = sut.SearchInChapter(chapter.Object, WrappedWithHTML(testedText), searchText, CancellationToken.None).ToList();

        Assert.AreEqual(1, results.Count);
    }

    [Test]
    public void SearchInChapter_ProduceResult_ForSentence()
    {
        const string testedText = "Hierarchia potrzeb według Maslowa, przedstawiona w&#160;formie piramidy, u&#160;podstaw której znalazły się potrzeby najbardziej podstawowe.";
        var searchText = "potrzeb według Maslo";
        // The phrase spans three words and ends inside "Maslowa", and FoundPhrase is the matched
        // span itself, not the whole last word.
        const string expectedResult = "potrzeb według Maslo";
        EpubSearchEngine sut = CreateSut();
        Mock<IChapter> chapter = CreateEpubChapter();

        var results = sut.SearchInChapter(chapter.Object, WrappedWithHTML(testedText), searchText, CancellationToken.None).ToList();

        Assert.AreEqual(1, results.Count);
        Assert.AreEqual(expectedResult, results[0].FoundPhrase);
    }

    [TestCase("\u00AD")]
    [TestCase("&shy;")]
    public void SearchInChapter_ProduceResult_ForSentenceWithHyphens(string hyphen)
    {
        // Every word carries hyphens at its syllable breaks: in one case as the raw U+00AD
        // character, in the other as the &shy; entity left in the HTML.
        var testedText = $"Hie{hyphen}rar{hyphen}chia pot{hyphen}rzeb wed{hyphen}ług Mas{hyphen}lowa, przed{hyphen}sta{hyphen}wio{hyphen}na w for{hyphen}mie pi{hyphen}ra{hyphen}mi{hyphen}dy, u pod{hyphen}staw któ{hyphen}rej zna{hyphen}laz{hyphen}ły się pot{hyphen}rze{hyphen}by naj{hyphen}bar{hyphen}dziej pod{hyphen}sta{hyphen}wo{hyphen}we.";
        var searchText = "potrzeb według Maslowa";
        EpubSearchEngine sut = CreateSut();
        Mock<IChapter> chapter = CreateEpubChapter();

        var results = sut.SearchInChapter(chapter.Object, WrappedWithHTML(testedText), searchText, CancellationToken.None).ToList();

        Assert.AreEqual(1, results.Count);
        // FoundPhrase equals the plain phrase, so the hyphens inside the matched span are left out
        // of it.
        Assert.AreEqual(searchText, results[0].FoundPhrase);
    }

    [TestCase("\u00AD")]
    [TestCase("&shy;")]
    public void SearchInChapter_ProduceResult_ForSearchPhraseWithHyphens(string hyphen)
    {
        var testedText = $"Hie{hyphen}rar{hyphen}chia pot{hyphen}rzeb wed{hyphen}ług Mas{hyphen}lowa, przed{hyphen}sta{hyphen}wio{hyphen}na w for{hyphen}mie pi{hyphen}ra{hyphen}mi{hyphen}dy, u pod{hyphen}staw któ{hyphen}rej zna{hyphen}laz{hyphen}ły się pot{hyphen}rze{hyphen}by naj{hyphen}bar{hyphen}dziej pod{hyphen}sta{hyphen}wo{hyphen}we.";
        // "Maslowa" appears in the text only as "Mas" + hyphen + "lowa", so a single hyphen in
        // either encoding must not break the match.
        var searchText = "Maslowa";
        EpubSearchEngine sut = CreateSut();
        Mock<IChapter> chapter = CreateEpubChapter();

        var results = sut.SearchInChapter(chapter.Object, WrappedWithHTML(testedText), searchText, CancellationToken.None).ToList();

        Assert.AreEqual(1, results.Count);
        Assert.AreEqual("Maslowa", results[0].FoundPhrase);
    }

    [Test]
    public void SearchInChapter_ProduceResult_ForCaseInsensitiveSearchPhrase()
    {
        const string testedText = "Hierarchia potrzeb według Maslowa, przedstawiona w formie piramidy, u podstaw której znalazły się potrzeby najbardziej podstawowe.";
        var searchText = "hierArchia Potrzeb wEdług maslowa";
        const string expectedResult = "Hierarchia potrzeb według Maslowa";
        EpubSearchEngine sut = CreateSut();
        Mock<IChapter> chapter = CreateEpubChapter();

        // The phrase is upper-cased once more before the call, so the engine receives "HIERARCHIA
        // POTRZEB WEDŁUG MASLOWA". FoundPhrase must still come back in the text's own casing.
        var results = sut.SearchInChapter(chapter.Object, WrappedWithHTML(testedText), searchText.ToUpperInvariant(), CancellationToken.None).ToList();

        Assert.AreEqual(1, results.Count);
        Assert.AreEqual(expectedResult, results[0].FoundPhrase);
    }

    [Test]
    public void SearchInChapter_NoProduceResult_CancellationTokenExists()
    {
        const string testedText = "Hierarchia potrzeb według Maslowa, przedstawiona w formie piramidy, u podstaw której znalazły się potrzeby najbardziej podstawowe.";
        const string searchText = "Maslowa";
        EpubSearchEngine sut = CreateSut();
        Mock<IChapter> chapter = CreateEpubChapter();
        var cts = new CancellationTokenSource();

        // The token is cancelled before enumeration starts, and the test expects an empty result
        // instead of an OperationCanceledException.
        cts.Cancel();
        var results = sut.SearchInChapter(chapter.Object, WrappedWithHTML(testedText), searchText, cts.Token).ToList();

        Assert.AreEqual(0, results.Count);
    }

    [TestCase("@")]
    [TestCase("#")]
    [TestCase("$")]
    [TestCase("%")]
    [TestCase("&")]
    [TestCase("*")]
    [TestCase("!")]
    [TestCase("?")]
    public void SearchInChapter_ProduceResult_ForSpecialCharacters(string specialCharacter)
    {
        // The character sits directly before "przedstawiona". In the "&" case it stays an
        // unescaped ampersand inside the HTML, and the phrase must still match it literally.
        var testedText = $"Hierarchia potrzeb według Maslowa, {specialCharacter}przedstawiona w formie piramidy, u podstaw której znalazły się potrzeby najbardziej podstawowe.";
        var searchText = $"{specialCharacter}przed";
        EpubSearchEngine sut = CreateSut();
        Mock<IChapter> chapter = CreateEpubChapter();

        var results = sut.SearchInChapter(chapter.Object, WrappedWithHTML(testedText), searchText, CancellationToken.None).ToList();

        Assert.AreEqual(1, results.Count);
        Assert.AreEqual(searchText, results[0].FoundPhrase);
    }

    [TestCase("\u00AD")]
    [TestCase("&shy;")]
    public void SearchInChapter_ResultLengthBiggerThanFoundPhraseLength_ForHyphenatedWord(string hyphen)
    {
        var testedText = $"Hie{hyphen}rar{hyphen}chia pot{hyphen}rzeb wed{hyphen}ług Mas{hyphen}lowa, przed{hyphen}sta{hyphen}wio{hyphen}na w for{hyphen}mie pi{hyphen}ra{hyphen}mi{hyphen}dy, u pod{hyphen}staw któ{hyphen}rej zna{hyphen}laz{hyphen}ły się pot{hyphen}rze{hyphen}by naj{hyphen}bar{hyphen}dziej pod{hyphen}sta{hyphen}wo{hyphen}we.";
        var searchText = "Maslowa";
        EpubSearchEngine sut = CreateSut();
        Mock<IChapter> chapter = CreateEpubChapter();

        var results = sut.SearchInChapter(chapter.Object, WrappedWithHTML(testedText), searchText, CancellationToken.None).ToList();

        Assert.AreEqual(1, results.Count);
        // The assertion holds for both hyphen encodings. Length therefore counts the one hyphen
        // inside "Mas-lowa" as one unit, whether it is the U+00AD character or the five-character
        // &shy; entity, while FoundPhrase leaves it out.
        Assert.IsTrue(results[0].FoundPhrase.Length + 1 == results[0].Length);
    }

    /// <summary>
    /// Produces the expected FilePosition for a word by letting the production ChapterProcessor
    /// annotate the same text. WrapText gets the byte length of HTMLOpenTags as its start offset,
    /// so the written fp values line up with offsets in the wrapped HTML the engine searches.
    /// </summary>
    private int PositionCalculatedFromChapterProcessor(string text, int wordNumber)
    {
        ChapterProcessor chapterProcessor = CreateChapterProcessor();
        var sb = new StringBuilder();
        chapterProcessor.WrapText(Encoding.UTF8, text, Encoding.UTF8.GetByteCount(HTMLOpenTags), sb, false, true);
        
        // Splitting on "fp=" leaves the text before the first entry at index 0, so wordNumber is
        // 1-based. The second split takes what lies between the first pair of single quotes, e.g.
        // fp='123' gives 123. Too large an index throws IndexOutOfRangeException, and a
        // non-numeric value makes int.Parse throw.
        return int.Parse(sb.ToString().Split("fp=")[wordNumber].Split("'")[1]);
    }

    private static string WrappedWithHTML(string text)
    {
        return HTMLOpenTags + text + HTMLCloseTags;
    }

    private EpubSearchEngine CreateSut()
    {
        // The engine gets the mocked content service, a delegate of chapter and offset that
        // returns 0 for every call, and a factory that creates a new HTML parser from
        // HTMLParserFactory each time it is invoked.
        return new EpubSearchEngine(_epubContentService.Object, (chapter, offset) => 0d, () => new HTMLParserFactory().Create());
    }

    private static Mock<IChapter> CreateEpubChapter()
    {
        // Strict behaviour makes a call to any member other than Title throw. A test therefore
        // fails if the engine reads anything else from the chapter.
        var chapter = new Mock<IChapter>(MockBehavior.Strict);
        chapter.SetupGet(x => x.Title).Returns("title");

        return chapter;
    }

    /// <summary>
    /// Sets UseHyphenation and Country on the settings mocks, with defaults false and Global,
    /// before building the processor that the position helper uses.
    /// </summary>
    private ChapterProcessor CreateChapterProcessor(bool useHypenation = false, Mobile.Common.Data.Country country = Mobile.Common.Data.Country.Global)
    {
        _readerSettings.Setup(x => x.UseHyphenation).Returns(useHypenation);
        _accountSettings.Setup(x => x.Country).Returns(country);
        
        return new ChapterProcessor(102400);
    }

    private bool ReadReaderSetting(Func<IReaderSettings, bool> selector)
    {
        return selector(_readerSettings.Object);
    }

    private Mobile.Common.Data.Country ReadAccountSetting(Func<IAccountSettings, Mobile.Common.Data.Country> selector)
    {
        return selector(_accountSettings.Object);
    }

    #endregion
}
