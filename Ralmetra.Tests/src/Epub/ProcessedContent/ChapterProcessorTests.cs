/*
 * Tests ChapterProcessor from the outside: WrapText turning plain text or markup into <w> and <ws>
 * elements carrying fp positions, HandleSpecialChars escaping text and inserting &shy; break
 * points, and ProcessChapter splitting whole chapters into chunks. Each test builds a fresh
 * processor through CreateSut, which configures the mocked settings and then constructs the
 * processor with a fixed integer argument. Larger chapter fixtures are embedded resources read by
 * ReadChapterFile and wrapped in TestChapter. Their expected word counts and chunk figures come
 * from ChapterProcessorSampleData.
 */
using Ralmetra.Mobile.Common;
using Ralmetra.Mobile.Common.Data;
using Ralmetra.Mobile.Db.Settings;
using Ralmetra.Mobile.Db.Settings.Models;
using Ralmetra.Epub.ProcessedContent;
using Moq;
using NUnit.Framework;
using System.Reflection;
using System.Text;

namespace Ralmetra.Tests.Epub.ProcessedContent;

[TestFixture]
public class ChapterProcessorTests
{
    /// <summary>
    /// Mock fields start as null! placeholders. CreateSut calls Setup on the reader, account and
    /// platform mocks each time it builds a processor.
    /// </summary>
    private Mock<ISettingsReader> _settingsReader = null!;
    private Mock<IReaderSettings> _readerSettings = null!;
    private Mock<IAccountSettings> _accountSettings = null!;
    private Mock<IPlatformInfo> _platformInfo = null!;
    private Ralmetra.Mobile.IoC.IContainer _container = null!;

    [Test]
    public void WrapText_RemovesUnicodeHyphenation_HyphenationTurnedOff()
    {
        // Expected result is a single <w> element with nothing but letters inside. Its fp is 0
        // because the word starts at the beginning of the text.
        var expected = "<w fp='0'>trzydziestoletnim</w>";

        var chapterBytes = new byte[] { 0x74, 0x72, 0x7A, 0x79, 0xC2, 0xAD, 0x64, 0x7A, 0x69, 0x65, 0xC2, 0xAD, 0x73, 0x74, 0x6F, 0xC2, 0xAD, 0x6C, 0x65, 0x74, 0xC2, 0xAD, 0x6E, 0x69, 0x6D };

        var chapterProcessor = CreateSut();
        var sb = new StringBuilder();
        // The bytes are decoded with the same UTF-8 encoding that is then passed to WrapText, so
        // the string and the encoding agree.
        var text = Encoding.UTF8.GetString(chapterBytes);
        // The last argument is the hyphenation switch. It goes straight to WrapText rather than
        // through CreateSut's useHypenation parameter.
        var stopWordIndex = chapterProcessor.WrapText(Encoding.UTF8, text, 0, sb, false, false);
        
        Assert.AreEqual(expected, sb.ToString());
        // After wrapping one word, the value returned by WrapText must be 1.
        Assert.AreEqual(1, stopWordIndex);
    }

    [Test]
    public void WrapText_KeepsUnicodeHyphenation_HyphenationTurnedOn()
    {
        // With hyphenation on, a raw U+00AD soft hyphen is written out as the numeric entity
        // &#173;.
        var expected = "<w fp='0'>trzy&#173;dzie&#173;sto&#173;let&#173;nim</w>";

        var chapterBytes = new byte[] { 0x74, 0x72, 0x7A, 0x79, 0xC2, 0xAD, 0x64, 0x7A, 0x69, 0x65, 0xC2, 0xAD, 0x73, 0x74, 0x6F, 0xC2, 0xAD, 0x6C, 0x65, 0x74, 0xC2, 0xAD, 0x6E, 0x69, 0x6D };

        var chapterProcessor = CreateSut();
        var sb = new StringBuilder();
        var text = Encoding.UTF8.GetString(chapterBytes);
        // Same bytes as the previous test, with only the last argument set to true, so any
        // difference in output comes from the hyphenation switch alone.
        var stopWordIndex = chapterProcessor.WrapText(Encoding.UTF8, text, 0, sb, false, true);

        Assert.AreEqual(expected, sb.ToString());
        Assert.AreEqual(1, stopWordIndex);
    }


    [Test]
    public void WrapText_RemovesHtmlEncodedHyphenation_HyphenationTurnedOff()
    {
        var expected = "<w fp='0'>trzydziestoletnim</w>";

        var chapterProcessor = CreateSut();
        var sb = new StringBuilder();
        // The input mixes four spellings of the soft hyphen: decimal entity, named &shy;, hex
        // &#xAD; and the raw U+00AD character. All of them must disappear when hyphenation is off.
        var text = "trzy&#173;dzie&shy;sto&#xAD;let\u00ADnim";
        var stopWordIndex = chapterProcessor.WrapText(Encoding.UTF8, text, 0, sb, false, false);

        Assert.AreEqual(expected, sb.ToString());
        Assert.AreEqual(1, stopWordIndex);
    }

    [Test]
    public void WrapText_RemovesHtmlEncodedHyphenationIgnoringCase_HyphenationTurnedOff()
    {
        var expected = "<w fp='0'>trzydziestoletnim</w>";

        var chapterProcessor = CreateSut();
        var sb = new StringBuilder();
        // The hex entities use every mix of letter case in "ad", so removal must match the hex
        // digits case-insensitively.
        var text = @"trzy&#xad;dzie&#xAd;sto&#xAD;let&#xaD;nim";
        var stopWordIndex = chapterProcessor.WrapText(Encoding.UTF8, text, 0, sb, false, false);

        Assert.AreEqual(expected, sb.ToString());
        Assert.AreEqual(1, stopWordIndex);
    }

    [Test]
    public void WrapText_KeepHtmlEncodedHyphenation_HyphenationTurnedOn()
    {
        // Entities that are already escaped come out exactly as written. Only the raw U+00AD is
        // converted to &#173;.
        var expected = "<w fp='0'>trzy&#173;dzie&shy;sto&#xAD;let&#173;nim</w>";

        var chapterProcessor = CreateSut();
        var sb = new StringBuilder();
        var text = "trzy&#173;dzie&shy;sto&#xAD;let\u00ADnim";
        var stopWordIndex = chapterProcessor.WrapText(Encoding.UTF8, text, 0, sb, false, true);

        Assert.AreEqual(expected, sb.ToString());
        Assert.AreEqual(1, stopWordIndex);
    }

    [Test]
    public void WrapText_KeepHtmlEncodedHyphenationIgnoringCase_HyphenationTurnedOn()
    {
        // With hyphenation on, hex entities are copied through unchanged and keep their original
        // letter case.
        var expected = "<w fp='0'>trzy&#xad;dzie&#xAd;sto&#xAD;let&#xaD;nim</w>";

        var chapterProcessor = CreateSut();
        var sb = new StringBuilder();
        var text = @"trzy&#xad;dzie&#xAd;sto&#xAD;let&#xaD;nim";
        var stopWordIndex = chapterProcessor.WrapText(Encoding.UTF8, text, 0, sb, false, true);

        Assert.AreEqual(expected, sb.ToString());
        Assert.AreEqual(1, stopWordIndex);
    }
    [Test]
    public void WrapText_CalculatesCorrectByteOffset_HyphenationTurnedOn()
    {
        // A long Polish paragraph with raw soft hyphens (U+00AD), non-breaking spaces (U+00A0),
        // and multi-byte UTF-8 letters and quotation marks, so character counts and UTF-8 byte
        // counts diverge.
        const string text =
            "Kry\u00ADzys zmu\u00ADsza do od\u00ADpo\u00ADwie\u00ADdzi na py\u00ADta\u00ADnie za\u00ADda\u00ADwa\u00ADne przez ludz\u00ADko\u00ADść od bar\u00ADdzo daw\u00ADna: jak dzia\u00ADłać w\u00A0trud\u00ADnych cza\u00ADsach? Wła\u00ADśnie o\u00A0to kil\u00ADka lat temu za\u00ADpy\u00ADtał pre\u00ADmie\u00ADra pe\u00ADwien pol\u00ADski przed\u00ADsi\u00ADębior\u00ADca: „Jak żyć, pa\u00ADnie pre\u00ADmie\u00ADrze?”. Nie\u00ADwie\u00ADlu zda\u00ADje so\u00ADbie spra\u00ADwę, że trud\u00ADne cza\u00ADsy i\u00A0kry\u00ADzys to\u00ADwa\u00ADrzy\u00ADszą ludz\u00ADko\u00ADści od za\u00ADwsze. W\u00A0za\u00ADsa\u00ADdzie po\u00ADwin\u00ADni\u00ADśmy już przy\u00ADwyk\u00ADnąć do tego, że kry\u00ADzys za\u00ADwsze w\u00A0ko\u00ADńcu nad\u00ADcho\u00ADdzi";

        var sut = CreateSut();
        var sb = new StringBuilder();

        sut.WrapText(Encoding.UTF8, text, 0, sb, false, true);

        // Takes the fp value of the last element. For a tail like "'512'>nad...</w>", splitting on
        // the apostrophe gives ["", "512", ">..."], and element 1 is parsed.
        var offsetEndIndex = int.Parse(sb.ToString().Split("fp=").Last().Split("'")[1]);

        // The hyphenation-off test below uses the same text and expects the same value, so the
        // recorded position of the last word must not depend on whether soft hyphens are kept in
        // the output.
        Assert.AreEqual(512, offsetEndIndex);
    }

    [Test]
    public void WrapText_CalculatesCorrectByteOffset_HyphenationTurnedOff()
    {
        const string text =
            "Kry\u00ADzys zmu\u00ADsza do od\u00ADpo\u00ADwie\u00ADdzi na py\u00ADta\u00ADnie za\u00ADda\u00ADwa\u00ADne przez ludz\u00ADko\u00ADść od bar\u00ADdzo daw\u00ADna: jak dzia\u00ADłać w\u00A0trud\u00ADnych cza\u00ADsach? Wła\u00ADśnie o\u00A0to kil\u00ADka lat temu za\u00ADpy\u00ADtał pre\u00ADmie\u00ADra pe\u00ADwien pol\u00ADski przed\u00ADsi\u00ADębior\u00ADca: „Jak żyć, pa\u00ADnie pre\u00ADmie\u00ADrze?”. Nie\u00ADwie\u00ADlu zda\u00ADje so\u00ADbie spra\u00ADwę, że trud\u00ADne cza\u00ADsy i\u00A0kry\u00ADzys to\u00ADwa\u00ADrzy\u00ADszą ludz\u00ADko\u00ADści od za\u00ADwsze. W\u00A0za\u00ADsa\u00ADdzie po\u00ADwin\u00ADni\u00ADśmy już przy\u00ADwyk\u00ADnąć do tego, że kry\u00ADzys za\u00ADwsze w\u00A0ko\u00ADńcu nad\u00ADcho\u00ADdzi";

        var sut = CreateSut();
        var sb = new StringBuilder();

        sut.WrapText(Encoding.UTF8, text, 0, sb, false, false);

        var offsetEndIndex = int.Parse(sb.ToString().Split("fp=").Last().Split("'")[1]);

        Assert.AreEqual(512, offsetEndIndex);
    }

    [TestCaseSource(nameof(SpecialCharsTestData))]
    public void HandleSpecialChars_ReturnsExpectedResult(string input, string expectedResult, bool isLink)
    {
        var sut = CreateSut();

        // When isLink is true, &shy; break points are added after '/', '-' and '&'. When it is
        // false, non-ASCII characters become numeric references and '<' and '>' are escaped.
        var actual = sut.HandleSpecialChars(new StringBuilder(input), isLink);

        Assert.AreEqual(expectedResult, actual.ToString());
    }

    /// <summary>
    /// Each row holds input, expected output and isLink. Link rows show that '#' also gets
    /// &amp;shy; after it, while '.', '?', '=' and ',' do not. Non-link rows show that '&amp;',
    /// '#', '/', '-' and double quotes pass through unchanged, so text like &amp;nbsp stays intact.
    /// Each non-ASCII character becomes its decimal code point, for example ą (U+0105) becomes
    /// &amp;#261; and ’ (U+2019) becomes &amp;#8217;.
    /// </summary>
    private static readonly object[] SpecialCharsTestData =
    {
        new object[]
        {
            "http://wolnelektury.pl/katalog/lektura/baczynski-historia",
            "http:/&shy;/&shy;wolnelektury.pl/&shy;katalog/&shy;lektura/&shy;baczynski-&shy;historia",
            true
        },
        new object[] { "początku", "pocz&#261;tku", false },
        new object[] { "©", "&#169;", false },
        new object[] { "Let’s", "Let&#8217;s", false },
        new object[] { "<Project", "&lt;Project", false },
        new object[] { "Sdk=\"Microsoft.NET.Sdk.Web\">", "Sdk=\"Microsoft.NET.Sdk.Web\"&gt;", false },
        new object[]
        {
            "http://curia.europa.eu/juris/document/document.jsf?text=FIFA&docid=139767&pageIndex=0&doclang=PL&mode=req&dir=&occ=first&part=1&cid=581454#ctx1",
            "http:/&shy;/&shy;curia.europa.eu/&shy;juris/&shy;document/&shy;document.jsf?text=FIFA&&shy;docid=139767&&shy;pageIndex=0&&shy;doclang=PL&&shy;mode=req&&shy;dir=&&shy;occ=first&&shy;part=1&&shy;cid=581454#&shy;ctx1",
            true
        },
        new object[] { "Ten&nbsputwór&nbspnie&nbspobjęty", "Ten&nbsputw&#243;r&nbspnie&nbspobj&#281;ty", false },
        new object[] { "białe/czarne", "bia&#322;e/czarne", false },
        new object[] { "test#test", "test#test", false },
        new object[] { "Autorstwa&nbsp-&nbspNa&nbspTych&nbspSamych&nbspWarunkach", "Autorstwa&nbsp-&nbspNa&nbspTych&nbspSamych&nbspWarunkach", false },
        new object[]
        {
            "www.ralmetra.pl/ebook-bozy-bojownicy-tom-2-trylogii-andrzej-sapkowski,b458592.html",
            "www.ralmetra.pl/&shy;ebook-&shy;bozy-&shy;bojownicy-&shy;tom-&shy;2-&shy;trylogii-&shy;andrzej-&shy;sapkowski,b458592.html",
            true
        },
        new object[]
        {
            "ralmetra.pl/ebook-bozy-bojownicy-tom-2-trylogii-andrzej-sapkowski,b458592.html",
            "ralmetra.pl/&shy;ebook-&shy;bozy-&shy;bojownicy-&shy;tom-&shy;2-&shy;trylogii-&shy;andrzej-&shy;sapkowski,b458592.html",
            true
        }
    };

    [Test]
    public void HandleSpecialChars_InputIsNull_ThrowsException()
    {
        var sut = CreateSut();

        // A null builder is rejected with ArgumentNullException rather than treated as empty
        // input.
        Assert.Throws<ArgumentNullException>(() => sut.HandleSpecialChars(null, false));
    }

    /// <summary>
    /// Evaluates a selector against the mocked reader settings, yielding whatever the last
    /// CreateSut call configured.
    /// </summary>
    private bool GetReaderSetting(Func<IReaderSettings, bool> selector)
    {
        return selector.Invoke(_readerSettings.Object);
    }

    /// <summary>
    /// Same pattern as GetReaderSetting, for the mocked account settings.
    /// </summary>
    private Ralmetra.Mobile.Common.Data.Country GetAccountSetting(Func<IAccountSettings, Country> selector)
    {
        return selector.Invoke(_accountSettings.Object);
    }

    /// <summary>
    /// Only the integer 102400 reaches the ChapterProcessor constructor. The three parameters are
    /// applied to the mocks, with no hyphenation, Poland and non-Android as defaults.
    /// </summary>
    private Ralmetra.Epub.ProcessedContent.ChapterProcessor CreateSut(bool useHypenation = false,
        Country country = Mobile.Common.Data.Country.Poland, bool isDroid = false)
    {
        _readerSettings.Setup(x => x.UseHyphenation).Returns(useHypenation);
        _accountSettings.Setup(x => x.Country).Returns(country);
        _platformInfo.Setup(x => x.IsDroid).Returns(isDroid);

        return new Ralmetra.Epub.ProcessedContent.ChapterProcessor(102400);
    }

    [Test]
    public void ProcessChapter_OnSampleChapters_ReturnsCorrectResults(
        [ValueSource(typeof(ChapterProcessorSampleData), nameof(ChapterProcessorSampleData.SampleChaptersTestData))]
        ChapterProcessorSampleData.TestChapterData testChapterData)
    {
        // Reads the named embedded fixture and wraps its raw bytes in a TestChapter for
        // processing.
        var chapterBytes = ReadChapterFile(testChapterData.FileName);
        var chapter = new TestChapter(chapterBytes);
        var sut = CreateSut();
        var mobileResult = sut.ProcessChapter(chapter);

        // The same chapter also goes through StandardChapterProcessor. Both word counts must equal
        // the fixture's expected count, so the two processors are held to one figure.
        var standardResult = new Ralmetra.Core.Epub.Reader.StandardChapterProcessor<ProcessedChapter>()
            .ProcessChapter(chapter);

        // Assert.Multiple reports both mismatches together instead of stopping at the first.
        Assert.Multiple(() =>
        {
            Assert.AreEqual(testChapterData.WordsCount, standardResult.TotalWordsCount);
            Assert.AreEqual(testChapterData.WordsCount, mobileResult.TotalWordsCount);
        });
    }

    [Test]
    public void ProcessChapter_OnSampleChapters_ReturnsCorrectNumberOfChunks(
        [ValueSource(typeof(ChapterProcessorSampleData), nameof(ChapterProcessorSampleData.SampleChaptersTestData))]
        ChapterProcessorSampleData.TestChapterData testChapterData)
    {
        var chapterBytes = ReadChapterFile(testChapterData.FileName);
        var chapter = new TestChapter(chapterBytes);
        var sut = CreateSut();
        var result = sut.ProcessChapter(chapter);

        // Chapter-level checks come first: per-chunk word counts must add up to the total, the
        // result must be positioned on chunk 0, and IsLastChunk must be true exactly when there is
        // a single chunk.
        Assert.Multiple(() =>
        {
            Assert.AreEqual(testChapterData.WordsCount, result.TotalWordsCount);
            Assert.AreEqual(testChapterData.WordsCount, result.Chunks.Sum(x => x.WordsCount));
            Assert.AreEqual(testChapterData.Chunks.Count(), result.Chunks.Count);
            Assert.IsTrue(result.IsFirstChunk);
            Assert.AreEqual(0, result.CurrentChunkIndex);
            Assert.AreEqual(result.Chunks.Count == 1, result.IsLastChunk);

            for (var chunkIndex = 0; chunkIndex < result.Chunks.Count; chunkIndex++)
            {
                var testChunk = testChapterData.Chunks.ElementAt(chunkIndex);
                var chunk = result.Chunks.ElementAt(chunkIndex);

                // Each chunk must contain both ends of its expected fp range. The start offset,
                // percent range and word count must match exactly, and every listed anchor must be
                // found in that chunk.
                Assert.IsTrue(chunk.HasFilePosition(testChunk.FpRange.Start));
                Assert.IsTrue(chunk.HasFilePosition(testChunk.FpRange.End));
                Assert.AreEqual(testChunk.StartFileOffsetIndex, chunk.StartFileOffsetIndex);
                Assert.AreEqual(testChunk.PercentRange.Start, chunk.PercentRange.Start);
                Assert.AreEqual(testChunk.PercentRange.End, chunk.PercentRange.End);
                Assert.AreEqual(testChunk.WordsCount, chunk.WordsCount);

                foreach (var anchorName in testChunk.Anchors)
                    Assert.IsTrue(chunk.HasAnchor(anchorName));
            }
        });
    }

    [Test]
    public void ProcessChapter_OnHugeSampleChapter_ReturnsCorrectNumberOfChunks()
    {
        // There is no assertion, so the test passes as long as ProcessChapter finishes on this
        // large fixture without throwing.
        const string fileName = "text-41-SAMPLE.ske.html";
        var chapterBytes = ReadChapterFile(fileName);
        var chapter = new TestChapter(chapterBytes);

        var chapterProcessor = CreateSut();
        var result = chapterProcessor.ProcessChapter(chapter);
    }

    [Test]
    public void ProcessChapter_ReforceHyphenopoly_ReforceHyphenopoly()
    {
        const string fileName = "0-text-0.xhtml";
        var chapterBytes = ReadChapterFile(fileName);
        var chapter = new TestChapter(chapterBytes);
        // With these linguistics values passed in, the markup after the head must carry no
        // lang='pl' attribute, in either the plain or the xml:lang form.
        var linguistics = new List<string>() { "tes-t1-low", "tes-t2-low" };

        var result = CreateSut().ProcessChapter(chapter, linguistics);

        Assert.Multiple(() =>
        {
            StringAssert.DoesNotContain("lang='pl'", result.HtmlContentParts.AfterHead);
            StringAssert.DoesNotContain("xml:lang='pl'", result.HtmlContentParts.AfterHead);
        });
    }

    private static byte[] ReadChapterFile(string fileName)
    {
        var assembly = Assembly.GetExecutingAssembly();
        // Single throws unless exactly one resource name ends with fileName, so fixture names must
        // be unique by suffix.
        var resourceName = assembly.GetManifestResourceNames().Single(str => str.EndsWith(fileName));
        using var stream = assembly.GetManifestResourceStream(resourceName);
        // The memory stream is pre-sized to the resource length before copying.
        using var ms = new MemoryStream((int)stream.Length);
        stream.CopyTo(ms);
        return ms.ToArray();
    }

    [Test]
    public void WrapText_KeepsRepeatableSpaces()
    {
        const string chapter = "<div><p>Lorem ipsum dolor sit amet, <br/>consectetur adipiscing elit.</p></div>";
        // A spacer div is inserted first, each word becomes a <w> element and each space a <ws>
        // element. Nothing after <br/> is written, yet the open <p> and <div> are still closed.
        // The fp values are not input character indexes: Lorem starts at index 8 but gets fp 30,
        // and the step stays 6 even after the three-letter "sit".
        const string expected = @"<div><div class='spacer' fp='0'></div><p><w fp='30'>Lorem</w><ws> </ws><w fp='36'>ipsum</w><ws> </ws><w fp='42'>dolor</w><ws> </ws><w fp='48'>sit</w><ws> </ws><w fp='54'>amet,</w><ws> </ws></p></div>";

        var written = new StringBuilder();
        CreateSut().WrapText(new UTF8Encoding(), chapter, 0, written, false, false);

        Assert.AreEqual(expected, written.ToString());
    }

    [Test]
    public void ProcessChapter_SplitsContentByWords()
    {
        const string chapter = "<div><p>Lorem ipsum dolor sit amet, <br/>consectetur adipiscing elit.</p></div>";

        // Passes null for the linguistics list plus 98 and 30.1f. With these values the text
        // splits into two chunks of two words each.
        var result = CreateSut().ProcessChapter(new TestChapter(chapter), null, 98, 30.1f);

        Assert.Multiple(() =>
        {
            Assert.AreEqual(2, result.Chunks.Count);
            // Each chunk is a standalone fragment that reopens <div><p>, starts with its own
            // spacer and closes both tags. Its fp values differ from the WrapText output for the
            // same markup (Lorem is 60 here and 30 there), so they depend on the extra arguments.
            Assert.AreEqual("<div><div class='spacer' fp='30'></div><p><w fp='60'>Lorem</w><ws> </ws><w fp='66'>ipsum</w></p></div>", result.Chunks.First().Content);
            Assert.AreEqual("<div><div class='spacer' fp='75'></div><p><w fp='105'>dolor</w><ws> </ws><w fp='111'>sit</w></p></div>", result.Chunks.Last().Content);
        });
    }
}
