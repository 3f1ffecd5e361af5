/*
 * Checks the string extension methods against fixed inputs. The methods cover several areas:
 * cleaning and rewriting catalogue URLs, splitting hrefs at '#', and detecting content-URL
 * prefixes. They also parse trial periods, Guids and hex colours, shorten quotes, split text at
 * its last sentence, read file positions, escape non-breaking spaces and replace line breaks. The
 * constructor installs a DryIoc adapter as the global container and registers three mocks on it.
 * SetUp and TearDown prepare and clear those mocks around every test. Each test calls one
 * extension and compares its result, with Option results compared against Option.None or
 * Option.Some.
 */
using Ralmetra.Extensions;
using Ralmetra.Mobile.Common;
using Ralmetra.Mobile.Db.Settings;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.IoC.DryIoc;
using Microsoft.Maui.Graphics;
using Moq;
using NUnit.Framework;
using Optional;
using System;

namespace Ralmetra.Tests.Extensions
{
    /// <summary>
    /// NUnit builds a single instance of this fixture by default, so the constructor runs once and
    /// its mocks are shared by every test; the per-test setup and teardown below exist for that
    /// reason.
    /// </summary>
    [TestFixture]
    public class StringExtensionsTests
    {
        private const int ProtocolVersion = 1;
        private const string NormalizedSimOperator = "26606";
        private const string PlatformVersion = "Android+2.2%2";

        /// <summary>
        /// These mocks are created once and handed to the container; anything that resolves these
        /// interfaces through the container receives these same mock objects.
        /// </summary>
        private readonly Mock<ITelephonyManager> _telephonyManager;
        private readonly Mock<IPlatformInfo> _platformInfo;
        private readonly Mock<ISettingsReader> _settingsReader;

        public StringExtensionsTests()
        {
            _telephonyManager = new Mock<ITelephonyManager>();
            _platformInfo = new Mock<IPlatformInfo>();
            _settingsReader = new Mock<ISettingsReader>();

            // The adapter is configured as the container before the registrations, and the
            // registrations are made on that same adapter instance.
            var container = new DryIocAdapter();
            IoCContainer.ConfigureContainer(container);

            // Each factory returns the mock's Object, which Moq creates once per mock, so every
            // resolution yields the same instance that the tests can stub.
            container.RegisterType(() => _telephonyManager.Object);
            container.RegisterType(() => _platformInfo.Object);
            container.RegisterType(() => _settingsReader.Object);
        }

        [SetUp]
        public void SetUp()
        {
            // SetupAllProperties makes every property store and return what is assigned to it. It
            // is repeated before each test because TearDown's Reset discards that behaviour.
            _telephonyManager.SetupAllProperties();
            _platformInfo.SetupAllProperties();
            _settingsReader.SetupAllProperties();
        }

        [TearDown]
        public void TearDown()
        {
            // Reset clears setups and recorded calls. Because the mocks outlive single tests, a
            // value stubbed in one test would otherwise still be returned in the next.
            _telephonyManager.Reset();
            _platformInfo.Reset();
            _settingsReader.Reset();

        }

        #region WithoutCatalogueParams

        /// <summary>
        /// These cases expect the appmode, sim, os and v parameters to be removed whatever their
        /// values are. Other parameters keep their order, and a query left empty loses its '?'. For
        /// example, "?sort=popularity&amp;appmode=true" becomes "?sort=popularity".
        /// </summary>
        [TestCase("/ebooki/?appmode=true", "/ebooki/")]
        [TestCase("/ebooki/?", "/ebooki/")]
        [TestCase("/ebook-uitest-audio-abo-autor,b38123.html?appmode=true", "/ebook-uitest-audio-abo-autor,b38123.html")]
        [TestCase("/ebooki/nowa-kategoria-kwiecien,g875/?appmode=true", "/ebooki/nowa-kategoria-kwiecien,g875/")]
        [TestCase("/ebooki/dla-dzieci-i-mlodziezy,g782/?sort=popularity&appmode=true", "/ebooki/dla-dzieci-i-mlodziezy,g782/?sort=popularity")]
        [TestCase("/ebooki/dla-dzieci-i-mlodziezy,g782/?testFilter=test&appmode=true", "/ebooki/dla-dzieci-i-mlodziezy,g782/?testFilter=test")]
        [TestCase("/ebooki/dla-dzieci-i-mlodziezy,g782/?testFilter=test&sim=26606", "/ebooki/dla-dzieci-i-mlodziezy,g782/?testFilter=test")]
        [TestCase("/ebooki/dla-dzieci-i-mlodziezy,g782/?testFilter=test&os=Android+2.2%2B", "/ebooki/dla-dzieci-i-mlodziezy,g782/?testFilter=test")]
        [TestCase("/ebooki/dla-dzieci-i-mlodziezy,g782/?testFilter=test&v=2", "/ebooki/dla-dzieci-i-mlodziezy,g782/?testFilter=test")]
        [TestCase("/ebooki/dla-dzieci-i-mlodziezy,g782/?testFilter=test&sim=26006&os=Android+2.2%2B&v=2", "/ebooki/dla-dzieci-i-mlodziezy,g782/?testFilter=test")]
        public void WithoutCatalogueParams_Should_Return_Expected_Value_For_Url(string inputValue, string expectedValue)
        {
            var actualValue = inputValue.WithoutCatalogueParams();

            Assert.AreEqual(expectedValue, actualValue);
        }

        /// <summary>
        /// The fragment must survive after the query is cleaned. When nothing is left of the query,
        /// the '?' disappears, so "/ebooki/?appmode=true#filters" becomes "/ebooki/#filters" and
        /// the bare "/ebooki/?#filters" becomes "/ebooki/#filters".
        /// </summary>
        [TestCase("/ebooki/?#filters", "/ebooki/#filters")]
        [TestCase("/ebooki/?appmode=true#filters", "/ebooki/#filters")]
        [TestCase("/ebooki/?appmode=true&os=Android+2.2%2B#filters", "/ebooki/#filters")]
        [TestCase("/ebooki/?os=Android+2.2%2B#filters", "/ebooki/#filters")]
        [TestCase("/ebooki/?appmode=true&sim=26606#filters", "/ebooki/#filters")]
        [TestCase("/ebooki/?sim=26606#filters", "/ebooki/#filters")]
        [TestCase("/ebooki/?appmode=true&v=2#filters", "/ebooki/#filters")]
        [TestCase("/ebooki/?v=2#filters", "/ebooki/#filters")]
        [TestCase("/ebooki/dla-dzieci-i-mlodziezy,g782/?testFilter=test&v=2#filters", "/ebooki/dla-dzieci-i-mlodziezy,g782/?testFilter=test#filters")]
        [TestCase("/ebooki/?appmode=true#filters_languages", "/ebooki/#filters_languages")]
        public void WithoutCatalogueParams_Should_Return_Excepted_Value_For_Url_With_Fragment(string inputValue, string expectedValue)
        {
            var actualValue = inputValue.WithoutCatalogueParams();

            Assert.AreEqual(expectedValue, actualValue);
        }

        /// <summary>
        /// URLs without any of the removed parameters come back character for character, including
        /// a lone '#' and a kept query followed by a fragment.
        /// </summary>
        [TestCase("/ebook-uitest-audio-abo-autor,b38123.html")]
        [TestCase("/ebooki/")]
        [TestCase("/ebooki/#")]
        [TestCase("/ebooki/dla-dzieci-i-mlodziezy,g782/?testFilter=test")]
        [TestCase("/ebooki/dla-dzieci-i-mlodziezy,g782/?testFilter=test#filters")]
        public void WithoutCatalogueParams_Should_Return_The_Same_Value_Without_Any_Changes(string url)
        {
            var actualValue = url.WithoutCatalogueParams();

            Assert.AreEqual(url, actualValue);
        }

        /// <summary>
        /// Every repeat of a removed parameter must go, and the name match ignores case, so
        /// "appMode" is stripped together with "appmode".
        /// </summary>
        [TestCase("/ebooki/?appmode=true&appmode=true", "/ebooki/")]
        [TestCase("/ebooki/?appmode=true&appMode=true", "/ebooki/")]
        [TestCase("/ebooki/?testFilter=test&appmode=true&appmode=true", "/ebooki/?testFilter=test")]
        [TestCase("/ebooki/?testFilter=test&sim=26006&sim=26606&v=2&os=Android+2.2%2B&sim=26606&v=2", "/ebooki/?testFilter=test")]
        public void WithoutCatalogueParams_Should_Return_Expected_Value_From_Url_With_Multiplicate_Params(string inputValue, string expectedValue)
        {
            var actualValue = inputValue.WithoutCatalogueParams();

            Assert.AreEqual(expectedValue, actualValue);
        }

        /// <summary>
        /// Fragment pieces separated by '&amp;' are sorted, so "#filters&amp;abc" comes back as
        /// "#abc&amp;filters".
        /// </summary>
        [TestCase("/ebooki/?appmode=true#filters&abc", "/ebooki/#abc&filters")]
        public void WithoutCatalogueParams_Should_Return_Expected_Value_With_Sorted_Fragments_From_Url(string inputValue, string expectedValue)
        {
            var actualValue = inputValue.WithoutCatalogueParams();

            Assert.AreEqual(expectedValue, actualValue);
        }
        #endregion

        #region WithAppendedAppMode

        /// <summary>
        /// The method adds "appMode=true" and sorts the query parameters. This places appMode ahead
        /// of names such as "otherAppMode" or "sort": "?sort=popularity" becomes
        /// "?appMode=true&amp;sort=popularity".
        /// </summary>
        [TestCase("/ebooki/", "/ebooki/?appMode=true")]
        [TestCase("/ebooki/?otherAppMode=true", "/ebooki/?appMode=true&otherAppMode=true")]
        [TestCase("/ebook-uitest-audio-abo-autor,b38123.html", "/ebook-uitest-audio-abo-autor,b38123.html?appMode=true")]
        [TestCase("/ebooki/nowa-kategoria-kwiecien,g875/", "/ebooki/nowa-kategoria-kwiecien,g875/?appMode=true")]
        [TestCase("/ebooki/dla-dzieci-i-mlodziezy,g782/?sort=popularity", "/ebooki/dla-dzieci-i-mlodziezy,g782/?appMode=true&sort=popularity")]
        public void WithAppendedAppMode_Should_Return_Expected_Value_For_Url(string inputValue, string expectedValue)
        {
            var actualValue = inputValue.WithAppendedAppMode();

            Assert.AreEqual(expectedValue, actualValue);
        }

        /// <summary>
        /// A query is created before the '#' when none exists, and the fragment is kept after it.
        /// An "appMode=true" inside the fragment does not count as the query parameter, so
        /// "#filters_languages&amp;appMode=true" still gets "?appMode=true" and its fragment pieces
        /// are sorted.
        /// </summary>
        [TestCase("/ebooki/dla-dzieci-i-mlodziezy,g782/?testFilter=test&v=2#filters", "/ebooki/dla-dzieci-i-mlodziezy,g782/?appMode=true&testFilter=test&v=2#filters")]
        [TestCase("/ebooki/#filters_languages", "/ebooki/?appMode=true#filters_languages")]
        [TestCase("/ebooki/#filters_languages&test", "/ebooki/?appMode=true#filters_languages&test")]
        [TestCase("/ebooki/?testFilter=test#filters_languages&test", "/ebooki/?appMode=true&testFilter=test#filters_languages&test")]
        [TestCase("/ebooki/#filters_languages&appMode=true", "/ebooki/?appMode=true#appMode=true&filters_languages")]
        public void WithAppendedAppMode_Should_Return_Expected_Value_For_Url_With_Fragment(string inputValue, string expectedValue)
        {
            var actualValue = inputValue.WithAppendedAppMode();

            Assert.AreEqual(expectedValue, actualValue);
        }

        /// <summary>
        /// An existing appMode in any casing is rewritten to the canonical "appMode=true" instead
        /// of being added a second time.
        /// </summary>
        [TestCase("/ebooki/?APPMODE=true", "/ebooki/?appMode=true")]
        [TestCase("/ebooki/?appMode=true", "/ebooki/?appMode=true")]
        public void WithAppendedAppMode_Should_Not_Add_AppMode_When_There_Is_App_Mode_In_Url(string inputValue, string expectedValue)
        {
            var actualValue = inputValue.WithAppendedAppMode();

            Assert.AreEqual(expectedValue, actualValue);
        }

        /// <summary>
        /// Any number of appMode entries in mixed casing collapse to one, and other parameters
        /// survive: "?APPMODE=true&amp;v=2&amp;appmode=true" becomes "?appMode=true&amp;v=2".
        /// </summary>
        [TestCase("/ebooki/?APPMODE=true&appmode=true&v=2", "/ebooki/?appMode=true&v=2")]
        [TestCase("/ebooki/?appmode=true&appmode=true", "/ebooki/?appMode=true")]
        [TestCase("/ebooki/?APPMODE=true&v=2&appmode=true", "/ebooki/?appMode=true&v=2")]
        public void WithAppendedAppMode_Should_Return_Result_With_Only_One_App_Mode(string inputValue, string expectedValue)
        {
            var actualValue = inputValue.WithAppendedAppMode();

            Assert.AreEqual(expectedValue, actualValue);
        }

        /// <summary>
        /// Unlike WithoutCatalogueParams, this method keeps sim and v. Both the query parameters
        /// and the fragment pieces come back sorted.
        /// </summary>
        [TestCase("/ebooki/?#filters&abc", "/ebooki/?appMode=true#abc&filters")]
        [TestCase("/ebooki/?sim=26606#filters&abc", "/ebooki/?appMode=true&sim=26606#abc&filters")]
        [TestCase("/ebooki/?v=2#filters&abc", "/ebooki/?appMode=true&v=2#abc&filters")]
        public void WithAppendedAppMode_Should_Sorted_Query_String_And_Fragments_In_Url(string inputValue, string expectedValue)
        {
            var actualValue = inputValue.WithAppendedAppMode();

            Assert.AreEqual(expectedValue, actualValue);
        }
        #endregion

        [Test]
        public void WithAppendedCatalogueParams_Should_Throw_Exception_When_Protocol_Version_Is_Less_Than_One()
        {
            // A protocol version of 0 must throw even for an empty string, so the version is
            // checked no matter what the URL contains.
            Assert.Throws<ArgumentOutOfRangeException>(() => "".WithAppendedCatalogueParams(0));
        }

        #region WithoutQueryString

        /// <summary>
        /// The whole query is dropped whatever it holds, and a URL that has no query is returned
        /// unchanged.
        /// </summary>
        [TestCase("https://oauth.partner.example/login", "https://oauth.partner.example/login")]
        [TestCase("https://catalogue-alpha.shop.example/ebooki/?appmode=true&sim=26006&os=Android+2.2%2B&v=2&appMode=true", "https://catalogue-alpha.shop.example/ebooki/")]
        [TestCase("https://catalogue-alpha.shop.example/ebooki/#filters", "https://catalogue-alpha.shop.example/ebooki/#filters")]
        public void WithoutQueryString_Should_Return_Expected_Value(string inputValue, string expectedValue)
        {
            var actualValue = inputValue.WithoutQueryString();

            Assert.AreEqual(expectedValue, actualValue);
        }

        /// <summary>
        /// The fragment pieces are sorted even when the URL has no query to remove.
        /// </summary>
        [TestCase("https://catalogue-alpha.shop.example/ebooki/#filters&abc", "https://catalogue-alpha.shop.example/ebooki/#abc&filters")]
        [TestCase("https://catalogue-alpha.shop.example/ebooki/?appmode=true&sim=26006&os=Android+2.2%2B&v=2&appMode=true#filters&abc", "https://catalogue-alpha.shop.example/ebooki/#abc&filters")]
        public void WithoutQueryString_Should_Return_Result_With_Sorted_Fragments_From_Url(string inputValue, string expectedValue)
        {
            var actualValue = inputValue.WithoutQueryString();

            Assert.AreEqual(expectedValue, actualValue);
        }

        #endregion

        #region SplitHrefAnchor

        /// <summary>
        /// The tuple holds the text before '#', the anchor including its '#', and the index of '#'
        /// (-1 when there is none). For example, "href#anchor" gives "href", "#anchor" and 4, while
        /// "href" gives an empty anchor and -1.
        /// </summary>
        [TestCase("href", "href", "", -1)]
        [TestCase("#anchor", "", "#anchor", 0)]
        [TestCase("href#anchor", "href", "#anchor", 4)]
        [TestCase("href#", "href", "#", 4)]
        public void SplitHrefAnchor_Should_Return_Expected_Value(string inputHref, string expectedHref, string expectedAnchor, int expectedAnchorIndex)
        {
            var (href, anchor, anchorIndex) = inputHref.SplitHrefAnchor();

            Assert.Multiple(() =>
            {
                Assert.AreEqual(expectedHref, href);
                Assert.AreEqual(expectedAnchor, anchor);
                Assert.AreEqual(expectedAnchorIndex, anchorIndex);
            });
        }

        #endregion

        #region GetContentUrlPrefix

        [TestCase("")]
        [TestCase("temp")]
        [TestCase("test")]
        [TestCase("file://")]
        [TestCase("file://android_asset")]
        [TestCase("viewer://")]
        [TestCase("viewer://ebook.content")]
        public void GetContentUrlPrefix_ShouldReturnNone_WhenStringHasWrongPrefix(string input)
        {
            Assert.AreEqual(Option.None<string>(), input.GetContentUrlPrefix());
        }

        [TestCase("file:///")]
        [TestCase("file:///android_asset/")]
        [TestCase("viewer://ebook.content/")]      
        public void GetContentUrlPrefix_ShouldReturnExpectedResult_WhenStringHasPrefix(string expectedResult)
        {
            var result = (expectedResult + "temp").GetContentUrlPrefix();

            Assert.IsTrue(result.HasValue);

            // MatchSome runs its lambda only for Some, so the HasValue assertion above is what
            // makes a None result fail the test.
            result.MatchSome(r =>
            {
                Assert.AreEqual(expectedResult, r);
            });
        }

        /// <summary>
        /// The duration is read in the ISO 8601 style as weeks times 7 plus days: "P4W2D" is 4*7+2
        /// = 30 and "P12W6D" is 84+6 = 90.
        /// </summary>
        [TestCase("P1D", 1)]
        [TestCase("P1W", 7)]
        [TestCase("P1W1D", 8)]
        [TestCase("P4W2D", 30)]
        [TestCase("P12W6D", 90)]
        public void GpTrialLengthInDays_ParseTrialPeriodInDays(string pattern, int expectedValue)
        {
            Assert.AreEqual(expectedValue, pattern.GpTrialLengthInDays());
        }
        #endregion

        #region ParseGuid

        /// <summary>
        /// Free text and a Guid with non-hex characters must both give None rather than throwing.
        /// </summary>
        [TestCase("invalid guid")]
        [TestCase("a6adfff4-wxyz-4271-bdc9-358a153e671c")]
        public void ParseGuid_ShouldReturnNone_WhenGuidStringIsInvalid(string guidString)
        {
            var resultGuidOpt = guidString.ParseGuid();

            Assert.AreEqual(Option.None<Guid>(), resultGuidOpt);
        }

        [Test]
        public void ParseGuid_ShouldReturnGuid_WhenGuidStringIsValid()
        {
            var guid = Guid.NewGuid();

            // The value round-trips through Guid.ToString's default hyphenated format and must
            // parse back to the same Guid.
            var resultGuidOpt = guid.ToString().ParseGuid();

            Assert.AreEqual(Option.Some(guid), resultGuidOpt);
        }
        #endregion

        #region ParseHexQuoteColor

        /// <summary>
        /// Only 3, 4, 6 or 8 hex digits after '#' are accepted. Lengths such as 1, 2, 5, 7 and 9,
        /// and text without '#', give None.
        /// </summary>
        [TestCase("invalid color")]
        [TestCase("#0")]
        [TestCase("#12")]
        [TestCase("#12345")]
        [TestCase("#1234567")]
        [TestCase("#123456789")]
        public void ParseHexQuoteColor_ShouldReturnNone_WhenHexColorStringIsInvalid(string hexColor)
        {
            var colorOpt = hexColor.ParseHexQuoteColor();

            Assert.AreEqual(Option.None<Color>(), colorOpt);
        }

        [TestCase("#123")]
        [TestCase("#1234")]
        [TestCase("#123456")]
        [TestCase("#12345678")]
        public void ParseHexColor_ShouldReturnColor_WhenHexColorStringIsValid(string hexColor)
        {
            var colorOpt = hexColor.ParseHexQuoteColor();

            // The expected colour is built by Color.FromArgb from the same string, so the parser
            // must agree with MAUI's reading of each accepted length.
            Assert.AreEqual(Option.Some(Color.FromArgb(hexColor)), colorOpt);
        }
        #endregion

        #region EllipsizeQuote

        [TestCase(null)]
        [TestCase("")]
        [TestCase("\r\n\t ")]
        public void EllipsizeQuote_ShouldReturnEmptyString_WhenStringIsNullOrWhiteSpace(string inputString)
        {
            // maxLength is one more than the input's length (1 for null), so the empty result must
            // come from the null-or-whitespace rule and not from truncation.
            var maxLength = (inputString?.Length ?? 0) + 1;

            var result = inputString.EllipsizeQuote(maxLength);

            Assert.AreEqual(string.Empty, result);
        }

        [Test]
        public void EllipsizeQuote_ThrowsArgumentOutOfRangeException_WhenMaxLengthIsEqualOrLessThanZero(
            [Values(-1, 0)] int maxLength)
        {
            // The Values attribute runs this test once for -1 and once for 0, and both must throw.
            Assert.Throws<ArgumentOutOfRangeException>(() => "Valid text".EllipsizeQuote(maxLength));
        }

        [TestCase(" Starts", "Starts")]
        [TestCase(" Starts and ends ", "Starts and ends")]
        [TestCase("Ends ", "Ends")]
        [TestCase("\n\tSpecial chars \r", "Special chars")]
        public void EllipsizeQuote_ReturnsTrimmedString_WhenStringLengthIsLessOrEqualMaxLength(
            string inputString, string expectedResult)
        {
            // maxLength is the untrimmed length, so the trimmed text always fits. Only outer
            // whitespace, including tabs and line breaks, is removed; inner spaces stay.
            var result = inputString.EllipsizeQuote(inputString.Length);

            Assert.AreEqual(expectedResult, result);
        }

        /// <summary>
        /// Outer whitespace is trimmed before measuring, and "..." is added beyond maxLength. A cut
        /// inside the first word keeps whole characters: 1 gives "T..." and 9 gives "Supercali...".
        /// A cut inside a later word backs off to the previous word: for "Two words", 4 to 6 all
        /// give "Two...".
        /// </summary>
        [TestCase(" \t\nTwo words", 1, "T...")]
        [TestCase(" \t\nTwo words", 2, "Tw...")]
        [TestCase(" \t\nTwo words", 3, "Two...")]
        [TestCase(" \t\nTwo words", 4, "Two...")]
        [TestCase(" \t\nTwo words", 5, "Two...")]
        [TestCase(" \t\nTwo words", 6, "Two...")]
        [TestCase("Supercalifragilisticexpialidocious", 9, "Supercali...")]
        public void EllipsizeQuote_ReturnsEllipsizedString_WhenTrimmedStringLengthIsLongerThanMaxLength(
            string inputString, int maxLength, string expectedResult)
        {
            var result = inputString.EllipsizeQuote(maxLength);

            Assert.AreEqual(expectedResult, result);
        }

        [Test]
        public void
            EllipsizeQuote_WhenTrimmedTextIsTrimmedAndShorterThanMaxLength_ShouldReturnTrimmedText()
        {
            var inputString = "–\u00A0 Oczywiście,  że  tak  myślisz,  bo  nie  jesteś  lepsza  od  niego.  Tak  samo  jak  on  zrezygnowałaś  z\u00A0 nauki.  Pani  modelka  i\u00A0 pan  tatuażysta.  Ile  będziecie  się  bawić  w\u00A0 tę  dorosłość?  ";
            // The expected value is string.Trim applied to the same literal. Only the outer
            // whitespace may be lost, and the inner double spaces and U+00A0 characters must
            // remain untouched.
            Assert.AreEqual(
                expected: "–\u00A0 Oczywiście,  że  tak  myślisz,  bo  nie  jesteś  lepsza  od  niego.  Tak  samo  jak  on  zrezygnowałaś  z\u00A0 nauki.  Pani  modelka  i\u00A0 pan  tatuażysta.  Ile  będziecie  się  bawić  w\u00A0 tę  dorosłość?  ".Trim(),
                actual: inputString.EllipsizeQuote(maxLength: 200));
        }
        #endregion

        #region SplitByLastSentence

        [Test]
        public void SplitByLastSentence_ThrowsANE_TextIsNull()
        {
            // A null receiver must raise ArgumentNullException.
            Assert.Throws<ArgumentNullException>(() => ((string)null).SplitByLastSentence());
        }

        /// <summary>
        /// Only '.' ends a sentence; '?' and '!' do not split. The text is split after the last '.'
        /// and the space after it is dropped. When the dot is inside markup, the split comes after
        /// the closing tag that follows it. Text with no dot, or that ends at its last dot, stays
        /// whole with an empty second part.
        /// </summary>
        [TestCase("Lorem ipsum dolor sit amet, consectetur adipiscing elit. Mauris", "Lorem ipsum dolor sit amet, consectetur adipiscing elit.", "Mauris")]
        [TestCase("Lorem ipsum dolor sit amet, consectetur adipiscing elit. Mauris luctus leo eu nunc varius, vitae egestas ipsum interdum. Morbi", "Lorem ipsum dolor sit amet, consectetur adipiscing elit. Mauris luctus leo eu nunc varius, vitae egestas ipsum interdum.", "Morbi")]
        [TestCase("Lorem ipsum dolor sit amet, consectetur adipiscing elit.", "Lorem ipsum dolor sit amet, consectetur adipiscing elit.", "")]
        [TestCase("Lorem ipsum dolor sit amet, consectetur adipiscing elit", "Lorem ipsum dolor sit amet, consectetur adipiscing elit", "")]
        [TestCase("<p>Lorem ipsum dolor sit amet</p>", "<p>Lorem ipsum dolor sit amet</p>", "")]
        [TestCase("<w>Lorem</w><w>ipsum.</w><w>dolor</w>", "<w>Lorem</w><w>ipsum.</w>", "<w>dolor</w>")]
        [TestCase("<w>Lorem.</w><w>ipsum?</w><w>dolor</w>", "<w>Lorem.</w>", "<w>ipsum?</w><w>dolor</w>")]
        [TestCase("<w>Lorem.</w><w>ipsum?</w><w>dolor!</w>", "<w>Lorem.</w>", "<w>ipsum?</w><w>dolor!</w>")]
        [TestCase("", "", "")]
        [TestCase(" ", " ", "")]
        [TestCase(".", ".", "")]
        public void SplitByLastSentence_SplitsTextByLastDot(string text, string firstPart, string secondPart)
        {
            var result = text.SplitByLastSentence();
            Assert.AreEqual(firstPart, result.FirstPart);
            Assert.AreEqual(secondPart, result.SecondPart);
        }
        #endregion

        #region FirstFilePosition

        [Test]
        public void FirstFilePosition_ThrowsANE_TextIsNull()
        {
            // A null receiver must raise ArgumentNullException.
            Assert.Throws<ArgumentNullException>(() => ((string)null).FirstFilePosition());
        }

        /// <summary>
        /// The integer inside single quotes after fp= is read, and the first occurrence wins (100,
        /// not 200). ValueOr(0) turns None into 0, which these non-zero expectations would reject.
        /// </summary>
        [TestCase("fp='100'", 100)]
        [TestCase("<w fp='100'>Lorem</w><ws> <ws><w fp='200'>ipsum</w>", 100)]
        public void FirstFilePosition_ReturnsValue_TextIsInCorrectFormat(string text, int value)
        {
            var result = text.FirstFilePosition();
            Assert.AreEqual(value, result.ValueOr(0));
        }

        /// <summary>
        /// Unquoted values, an unclosed quote around a non-number, and empty or blank text must all
        /// give None.
        /// </summary>
        [TestCase("fp=100")]
        [TestCase("fp='a")]
        [TestCase("")]
        [TestCase(" ")]
        public void FirstFilePosition_ReturnsNoValue_TextIsInWrongFormat(string text)
        {
            Assert.IsFalse(text.FirstFilePosition().HasValue);
        }

        #endregion

        #region EscapeNonBreakingSpace

        /// <summary>
        /// Whitespace-only, empty and null input all return string.Empty.
        /// </summary>
        [TestCase(" ")]
        [TestCase("")]
        [TestCase(null)]
        public void EscapeNonBreakingSpace_WhitespaceOrNull_ReturnsStringEmpty(string inputString)
        {
            var result = inputString.EscapeNonBreakingSpace();

            Assert.AreEqual(string.Empty, result);
        }

        [Test]
        public void EscapeNonBreakingSpace_StringIsEmpty_ReturnsStringEmpty()
        {
            var emptyString = string.Empty;

            var result = emptyString.EscapeNonBreakingSpace();

            Assert.AreEqual(string.Empty, result);
        }

        [Test]
        public void EscapeNonBreakingSpace_NormalString_NothingHasChanged()
        {
            // Ordinary spaces and Polish diacritics must pass through unchanged.
            var normalString = "Testowy string z różnymi znakami ęóąśłżźćń";

            var result = normalString.EscapeNonBreakingSpace();

            Assert.AreEqual("Testowy string z różnymi znakami ęóąśłżźćń", result);
        }

        [Test]
        public void EscapeNonBreakingSpace_StringWithBreakingSpaces_StringWithBreakingSpacesEscaped()
        {
            // The expected text has U+00A0 between certain words and an ordinary trailing space.
            // The localized resource's form of those spaces must therefore become the real
            // non-breaking space character.
            var stringEnterLogin = Mobile.Localization.StringResources.ReviewDescription1;

            var result = stringEnterLogin.EscapeNonBreakingSpace();

            Assert.AreEqual("Pamiętaj, że recenzja zostanie opublikowana" + "\u00A0" + "w serwisie Ralmetra" + "\u00A0" + "i podpisana Twoim loginem ", result);
        }
        #endregion

        #region RemoveNewLines

        /// <summary>
        /// Both null and empty input return string.Empty.
        /// </summary>
        [TestCase("")]
        [TestCase(null)]
        public void RemoveNewLines_TextIsEmptyOrNull_ReturnsStringEmpty(string inputString)
        {
            var result = inputString.RemoveNewLines();

            Assert.AreEqual(string.Empty, result);
        }

        [Test]
        public void RemoveNewLines_TextIsStringEmptyOrNull_ReturnsStringEmpty()
        {
            var emptyString = string.Empty;

            var result = emptyString.RemoveNewLines();

            Assert.AreEqual(string.Empty, result);
        }

        /// <summary>
        /// Each '\r' and each '\n' becomes one space on its own, with no collapsing or trimming, so
        /// "\r\n" gives two spaces: "Test\r\n" becomes "Test  ".
        /// </summary>
        [TestCase("Test", "Test")]
        [TestCase("Test\n", "Test ")]
        [TestCase("Test\n\n", "Test  ")]
        [TestCase("Test\nTest\nTest", "Test Test Test")]
        [TestCase("Test\r", "Test ")]
        [TestCase("Test\r\r", "Test  ")]
        [TestCase("Test\rTest\rTest", "Test Test Test")]
        [TestCase("Test\n\r", "Test  ")]
        [TestCase("Test\r\n", "Test  ")]
        [TestCase("Test\nTest\r", "Test Test ")]
        [TestCase("Test\rTest\n", "Test Test ")]
        public void RemoveNewLines_InputText_ReturnsAdjustedText(string inputText, string expectedText)
        {
            var result = inputText.RemoveNewLines();

            Assert.AreEqual(expectedText, result);
        }

        #endregion
    }
}
