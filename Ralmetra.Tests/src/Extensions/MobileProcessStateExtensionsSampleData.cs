/*
 * Table of cases for splitting buffered chapter HTML into one stored chunk and a leftover body.
 * Each case pairs a setup with the expected state afterwards. The setup holds the body markup, the
 * list of tags open in the body and the current parser chunk. The expected state holds the chunk
 * markup, the remaining body and three counts. In every case the cut falls after the single word
 * element whose text ends in a period. The chunk is closed off at that word, and the remainder
 * reopens whatever was still open there.
 */
using Ralmetra.Epub.ProcessedContent;
using Majestic12;

namespace Ralmetra.Tests.Extensions;

/// <summary>
/// Holds all ten cases in one static list, built once when the class is first used and shared by
/// every reader, so changing a case's settable properties or lists would carry over to later
/// readers.
/// </summary>
internal static class MobileProcessStateExtensionsSampleData
{
    /// <summary>
    /// Every case uses the same five words at fp 0, 4, 9, 16 and 23, separated by ws elements, and
    /// the same current chunk. Cases differ in where the period falls, how deeply the elements nest
    /// and whether the body writes its own trailing closing tags. Cases two and three differ only
    /// in a final closing div, as do cases five and six. In each pair the expected remainder keeps
    /// or lacks that div, so markup after the cut is carried over exactly as written.
    /// </summary>
    internal static readonly IEnumerable<StoreChunkBuilderTestData> TestCases =
        new List<StoreChunkBuilderTestData>()
        {
            new StoreChunkBuilderTestData()
            {
                // First case, traced: the period is on "dwa." (fp 4) inside div and p.x. The chunk
                // takes "raz", the space and "dwa.", then ends with "</p></div>" because both
                // elements are open at that point. The remainder begins with "<div><p class='x'>"
                // to reopen them. It goes on with the space and "trzy" that followed the cut, then
                // keeps p.y unchanged. p.y is the one listed open tag, and the expected count
                // stays 1.
                Setup = new StoreChunkBuilderSetup()
                {
                    BodyContent = "<div>" +
                                  "<p class='x'>" +
                                  "<w fp=\'0\'>raz</w>" +
                                  "<ws> </ws>" +
                                  "<w fp=\'4\'>dwa.</w>" +
                                  "<ws> </ws>" +
                                  "<w fp=\'9\'>trzy</w>" +
                                  "</p>" +
                                  "</div>" +
                                  "<p class='y'>" +
                                  "<w fp=\'16\'>cztery</w>" +
                                  "<ws> </ws>" +
                                  "<w fp=\'23\'>pi&#281;&#263;</w>" +
                                  "</p>",
                    TagsOpenedInBody = new List<(string tagName, string tagCode)>()
                    {
                        ("p", "<p class='y'>")
                    },
                    CurrentChunk = HtmlChunkFactory.CreateTextChunk("cztery pięć")
                },
                ExpectedState = new StoreChunkBuilderExpectedState()
                {
                    ChunkContent = "<div>" +
                                   "<p class='x'>" +
                                   "<w fp=\'0\'>raz</w>" +
                                   "<ws> </ws>" +
                                   "<w fp=\'4\'>dwa.</w>" +
                                   "</p>" +
                                   "</div>",
                    BodyContent = "<div>" +
                                  "<p class='x'>" +
                                  "<ws> </ws>" +
                                  "<w fp=\'9\'>trzy</w>" +
                                  "</p>" +
                                  "</div>" +
                                  "<p class='y'>" +
                                  "<w fp=\'16\'>cztery</w>" +
                                  "<ws> </ws>" +
                                  "<w fp=\'23\'>pi&#281;&#263;</w>" +
                                  "</p>",
                    TagOpenInBodyCount = 1,
                    ChunkCount = 1,
                    TotalFilePositionCountSet = 2
                }
            },
            new StoreChunkBuilderTestData()
            {
                Setup = new StoreChunkBuilderSetup()
                {
                    BodyContent = "<div>" +
                                  "<p class='x'>" +
                                  "<w fp=\'0\'>raz</w>" +
                                  "<ws> </ws>" +
                                  "<w fp=\'4\'>dwa.</w>" +
                                  "<ws> </ws>" +
                                  "<w fp=\'9\'>trzy</w>" +
                                  "</p>" +
                                  "<p class='y'>" +
                                  "<w fp=\'16\'>cztery</w>" +
                                  "<ws> </ws>" +
                                  "<w fp=\'23\'>pi&#281;&#263;</w>" +
                                  "</p>" +
                                  "</div>",
                    TagsOpenedInBody = new List<(string tagName, string tagCode)>()
                    {
                        ("div", "<div>"),
                        ("p", "<p class='y'>")
                    },
                    CurrentChunk = HtmlChunkFactory.CreateTextChunk("cztery pięć")
                },
                ExpectedState = new StoreChunkBuilderExpectedState()
                {
                    ChunkContent = "<div>" +
                                   "<p class='x'>" +
                                   "<w fp=\'0\'>raz</w>" +
                                   "<ws> </ws>" +
                                   "<w fp=\'4\'>dwa.</w>" +
                                   "</p>" +
                                   "</div>",
                    BodyContent = "<div>" +
                                  "<p class='x'>" +
                                  "<ws> </ws>" +
                                  "<w fp=\'9\'>trzy</w>" +
                                  "</p>" +
                                  "<p class='y'>" +
                                  "<w fp=\'16\'>cztery</w>" +
                                  "<ws> </ws>" +
                                  "<w fp=\'23\'>pi&#281;&#263;</w>" +
                                  "</p>" +
                                  "</div>",
                    TagOpenInBodyCount = 2,
                    ChunkCount = 1,
                    TotalFilePositionCountSet = 2
                }
            },
            new StoreChunkBuilderTestData()
            {
                Setup = new StoreChunkBuilderSetup()
                {
                    BodyContent = "<div>" +
                                  "<p class='x'>" +
                                  "<w fp=\'0\'>raz</w>" +
                                  "<ws> </ws>" +
                                  "<w fp=\'4\'>dwa.</w>" +
                                  "<ws> </ws>" +
                                  "<w fp=\'9\'>trzy</w>" +
                                  "</p>" +
                                  "<p class='y'>" +
                                  "<w fp=\'16\'>cztery</w>" +
                                  "<ws> </ws>" +
                                  "<w fp=\'23\'>pi&#281;&#263;</w>" +
                                  "</p>",
                    TagsOpenedInBody = new List<(string tagName, string tagCode)>()
                    {
                        ("div", "<div>"),
                        ("p", "<p class='y'>")
                    },
                    CurrentChunk = HtmlChunkFactory.CreateTextChunk("cztery pięć")
                },
                ExpectedState = new StoreChunkBuilderExpectedState()
                {
                    ChunkContent = "<div>" +
                                   "<p class='x'>" +
                                   "<w fp=\'0\'>raz</w>" +
                                   "<ws> </ws>" +
                                   "<w fp=\'4\'>dwa.</w>" +
                                   "</p>" +
                                   "</div>",
                    BodyContent = "<div>" +
                                  "<p class='x'>" +
                                  "<ws> </ws>" +
                                  "<w fp=\'9\'>trzy</w>" +
                                  "</p>" +
                                  "<p class='y'>" +
                                  "<w fp=\'16\'>cztery</w>" +
                                  "<ws> </ws>" +
                                  "<w fp=\'23\'>pi&#281;&#263;</w>" +
                                  "</p>",
                    TagOpenInBodyCount = 2,
                    ChunkCount = 1,
                    TotalFilePositionCountSet = 2
                }
            },
            new StoreChunkBuilderTestData()
            {
                Setup = new StoreChunkBuilderSetup()
                {
                    BodyContent = "<div>" +
                                  "<p class='x'>" +
                                  "<w fp=\'0\'>raz</w>" +
                                  "<ws> </ws>" +
                                  "<w fp=\'4\'>dwa</w>" +
                                  "<ws> </ws>" +
                                  "<w fp=\'9\'>trzy.</w>" +
                                  "</p>" +
                                  "</div>" +
                                  "<p class='y'>" +
                                  "<w fp=\'16\'>cztery</w>" +
                                  "<ws> </ws>" +
                                  "<w fp=\'23\'>pi&#281;&#263;</w>" +
                                  "</p>",
                    TagsOpenedInBody = new List<(string tagName, string tagCode)>()
                    {
                        ("p", "<p class='y'>")
                    },
                    CurrentChunk = HtmlChunkFactory.CreateTextChunk("cztery pięć")
                },
                ExpectedState = new StoreChunkBuilderExpectedState()
                {
                    ChunkContent = "<div>" +
                                   "<p class='x'>" +
                                   "<w fp=\'0\'>raz</w>" +
                                   "<ws> </ws>" +
                                   "<w fp=\'4\'>dwa</w>" +
                                   "<ws> </ws>" +
                                   "<w fp=\'9\'>trzy.</w>" +
                                   "</p>" +
                                   "</div>",
                    BodyContent = "<p class='y'>" +
                                  "<w fp=\'16\'>cztery</w>" +
                                  "<ws> </ws>" +
                                  "<w fp=\'23\'>pi&#281;&#263;</w>" +
                                  "</p>",
                    TagOpenInBodyCount = 1,
                    ChunkCount = 1,
                    TotalFilePositionCountSet = 2
                }
            },
            new StoreChunkBuilderTestData()
            {
                Setup = new StoreChunkBuilderSetup()
                {
                    BodyContent = "<div>" +
                                  "<p class='x'>" +
                                  "<w fp=\'0\'>raz</w>" +
                                  "<ws> </ws>" +
                                  "<w fp=\'4\'>dwa</w>" +
                                  "<ws> </ws>" +
                                  "<w fp=\'9\'>trzy.</w>" +
                                  "</p>" +
                                  "<p class='y'>" +
                                  "<w fp=\'16\'>cztery</w>" +
                                  "<ws> </ws>" +
                                  "<w fp=\'23\'>pi&#281;&#263;</w>" +
                                  "</p>" +
                                  "</div>",
                    TagsOpenedInBody = new List<(string tagName, string tagCode)>()
                    {
                        ("div", "<div>"),
                        ("p", "<p class='y'>")
                    },
                    CurrentChunk = HtmlChunkFactory.CreateTextChunk("cztery pięć")
                },
                ExpectedState = new StoreChunkBuilderExpectedState()
                {
                    ChunkContent = "<div>" +
                                   "<p class='x'>" +
                                   "<w fp=\'0\'>raz</w>" +
                                   "<ws> </ws>" +
                                   "<w fp=\'4\'>dwa</w>" +
                                   "<ws> </ws>" +
                                   "<w fp=\'9\'>trzy.</w>" +
                                   "</p>" +
                                   "</div>",
                    BodyContent = "<div>" +
                                  "<p class='y'>" +
                                  "<w fp=\'16\'>cztery</w>" +
                                  "<ws> </ws>" +
                                  "<w fp=\'23\'>pi&#281;&#263;</w>" +
                                  "</p>" +
                                  "</div>",
                    TagOpenInBodyCount = 2,
                    ChunkCount = 1,
                    TotalFilePositionCountSet = 2
                }
            },
            new StoreChunkBuilderTestData()
            {
                Setup = new StoreChunkBuilderSetup()
                {
                    BodyContent = "<div>" +
                                  "<p class='x'>" +
                                  "<w fp=\'0\'>raz</w>" +
                                  "<ws> </ws>" +
                                  "<w fp=\'4\'>dwa</w>" +
                                  "<ws> </ws>" +
                                  "<w fp=\'9\'>trzy.</w>" +
                                  "</p>" +
                                  "<p class='y'>" +
                                  "<w fp=\'16\'>cztery</w>" +
                                  "<ws> </ws>" +
                                  "<w fp=\'23\'>pi&#281;&#263;</w>" +
                                  "</p>",
                    TagsOpenedInBody = new List<(string tagName, string tagCode)>()
                    {
                        ("div", "<div>"),
                        ("p", "<p class='y'>")
                    },
                    CurrentChunk = HtmlChunkFactory.CreateTextChunk("cztery pięć")
                },
                ExpectedState = new StoreChunkBuilderExpectedState()
                {
                    ChunkContent = "<div>" +
                                   "<p class='x'>" +
                                   "<w fp=\'0\'>raz</w>" +
                                   "<ws> </ws>" +
                                   "<w fp=\'4\'>dwa</w>" +
                                   "<ws> </ws>" +
                                   "<w fp=\'9\'>trzy.</w>" +
                                   "</p>" +
                                   "</div>",
                    BodyContent = "<div>" +
                                  "<p class='y'>" +
                                  "<w fp=\'16\'>cztery</w>" +
                                  "<ws> </ws>" +
                                  "<w fp=\'23\'>pi&#281;&#263;</w>" +
                                  "</p>",
                    TagOpenInBodyCount = 2,
                    ChunkCount = 1,
                    TotalFilePositionCountSet = 2
                }
            },
            new StoreChunkBuilderTestData()
            {
                Setup = new StoreChunkBuilderSetup()
                {
                    BodyContent = "<div>" +
                                  "<p class='x'>" +
                                  "<w fp=\'0\'>raz</w>" +
                                  "<ws> </ws>" +
                                  "<w fp=\'4\'>dwa</w>" +
                                  "<ws> </ws>" +
                                  "<w fp=\'9\'>trzy</w>" +
                                  "</p>" +
                                  "<p class='y'>" +
                                  "<w fp=\'16\'>cztery</w>" +
                                  "<ws> </ws>" +
                                  "<w fp=\'23\'>pi&#281;&#263;.</w>" +
                                  "</p>",
                    TagsOpenedInBody = new List<(string tagName, string tagCode)>()
                    {
                        ("div", "<div>"),
                    },
                    CurrentChunk = HtmlChunkFactory.CreateTextChunk("cztery pięć")
                },
                ExpectedState = new StoreChunkBuilderExpectedState()
                {
                    ChunkContent = "<div>" +
                                   "<p class='x'>" +
                                   "<w fp=\'0\'>raz</w>" +
                                   "<ws> </ws>" +
                                   "<w fp=\'4\'>dwa</w>" +
                                   "<ws> </ws>" +
                                   "<w fp=\'9\'>trzy</w>" +
                                   "</p>" +
                                   "<p class='y'>" +
                                   "<w fp=\'16\'>cztery</w>" +
                                   "<ws> </ws>" +
                                   "<w fp=\'23\'>pi&#281;&#263;.</w>" +
                                   "</p>" +
                                   "</div>",
                    BodyContent = "<div>",
                    TagOpenInBodyCount = 1,
                    ChunkCount = 1,
                    TotalFilePositionCountSet = 1
                }
            },
            new StoreChunkBuilderTestData()
            {
                Setup = new StoreChunkBuilderSetup()
                {
                    BodyContent = "<div class='a'>" +
                                  "<div class='b'>" +
                                  "<p class='x'>" +
                                  "<w fp=\'0\'>raz</w>" +
                                  "<ws> </ws>" +
                                  "<w fp=\'4\'>dwa.</w>" +
                                  "<ws> </ws>" +
                                  "<w fp=\'9\'>trzy</w>" +
                                  "</p>" +
                                  "</div>" +
                                  "<p class='y'>" +
                                  "<w fp=\'16\'>cztery</w>" +
                                  "<ws> </ws>" +
                                  "<w fp=\'23\'>pi&#281;&#263;</w>" +
                                  "</p>" +
                                  "</div>",
                    TagsOpenedInBody = new List<(string tagName, string tagCode)>()
                    {
                        ("div", "<div class='a'>"),
                        ("p", "<p class='y'>")
                    },
                    CurrentChunk = HtmlChunkFactory.CreateTextChunk("cztery pięć")
                },
                ExpectedState = new StoreChunkBuilderExpectedState()
                {
                    ChunkContent = "<div class='a'>" +
                                   "<div class='b'>" +
                                   "<p class='x'>" +
                                   "<w fp=\'0\'>raz</w>" +
                                   "<ws> </ws>" +
                                   "<w fp=\'4\'>dwa.</w>" +
                                   "</p>" +
                                   "</div>" +
                                   "</div>",
                    BodyContent = "<div class='a'>" +
                                  "<div class='b'>" +
                                  "<p class='x'>" +
                                  "<ws> </ws>" +
                                  "<w fp=\'9\'>trzy</w>" +
                                  "</p>" +
                                  "</div>" +
                                  "<p class='y'>" +
                                  "<w fp=\'16\'>cztery</w>" +
                                  "<ws> </ws>" +
                                  "<w fp=\'23\'>pi&#281;&#263;</w>" +
                                  "</p>" +
                                  "</div>",
                    TagOpenInBodyCount = 2,
                    ChunkCount = 1,
                    TotalFilePositionCountSet = 2
                }
            },
            new StoreChunkBuilderTestData()
            {
                Setup = new StoreChunkBuilderSetup()
                {
                    BodyContent = "<div class='a'>" +
                                  "<p class='x'>" +
                                  "<w fp=\'0\'>raz</w>" +
                                  "<ws> </ws>" +
                                  "<w fp=\'4\'>dwa</w>" +
                                  "<ws> </ws>" +
                                  "<w fp=\'9\'>trzy.</w>" +
                                  "</p>" +
                                  "</div>",
                    TagsOpenedInBody = new List<(string tagName, string tagCode)>()
                    {
                        ("div", "<div class='a'>"),
                        ("p", "<p class='x'>")
                    },
                    CurrentChunk = HtmlChunkFactory.CreateTextChunk("cztery pięć")
                },
                ExpectedState = new StoreChunkBuilderExpectedState()
                {
                    ChunkContent = "<div class='a'>" +
                                   "<p class='x'>" +
                                   "<w fp=\'0\'>raz</w>" +
                                   "<ws> </ws>" +
                                   "<w fp=\'4\'>dwa</w>" +
                                   "<ws> </ws>" +
                                   "<w fp=\'9\'>trzy.</w>" +
                                   "</p>" +
                                   "</div>",
                    BodyContent = string.Empty,
                    TagOpenInBodyCount = 0,
                    ChunkCount = 1,
                    TotalFilePositionCountSet = 1
                }
            },
            new StoreChunkBuilderTestData()
            {
                Setup = new StoreChunkBuilderSetup()
                {
                    BodyContent = "<div class='a'>" +
                                  "<p class='x'>" +
                                  "<w fp=\'0\'>raz</w>" +
                                  "<ws> </ws>" +
                                  "<w fp=\'4\'>dwa</w>" +
                                  "<ws> </ws>" +
                                  "<w fp=\'9\'>trzy.</w>",
                    TagsOpenedInBody = new List<(string tagName, string tagCode)>()
                    {
                        ("div", "<div class='a'>"),
                        ("p", "<p class='x'>")
                    },
                    CurrentChunk = HtmlChunkFactory.CreateTextChunk("cztery pięć")
                },
                ExpectedState = new StoreChunkBuilderExpectedState()
                {
                    ChunkContent = "<div class='a'>" +
                                   "<p class='x'>" +
                                   "<w fp=\'0\'>raz</w>" +
                                   "<ws> </ws>" +
                                   "<w fp=\'4\'>dwa</w>" +
                                   "<ws> </ws>" +
                                   "<w fp=\'9\'>trzy.</w>" +
                                   "</p>" +
                                   "</div>",
                    BodyContent = "<div class='a'>" +
                                  "<p class='x'>",
                    TagOpenInBodyCount = 2,
                    ChunkCount = 1,
                    TotalFilePositionCountSet = 1
                }
            }
        };
}

/// <summary>
/// One row of the table: the state before the split and the state expected after it, both settable
/// so each case is a single object initializer.
/// </summary>
internal class StoreChunkBuilderTestData
{
    /// <summary>
    /// Each case builds its own setup object and its own lists, so no two cases share a list
    /// instance.
    /// </summary>
    public StoreChunkBuilderSetup Setup
    {
        get;
        set;
    }
    /// <summary>
    /// Holds only strings and counts, so a case states what text must result and how many tags,
    /// chunks and file positions follow, not which builder objects.
    /// </summary>
    public StoreChunkBuilderExpectedState ExpectedState
    {
        get;
        set;
    }
}

/// <summary>
/// Builds Majestic12 parser chunks for the setups.
/// </summary>
internal static class HtmlChunkFactory
{
    /// <summary>
    /// Every case calls this with "cztery pięć". Because the current chunk's text never changes,
    /// differences between expected states come only from the body markup and the tag list.
    /// </summary>
    internal static HTMLchunk CreateTextChunk(string text)
    {
        // Only the chunk type and its HTML text are set here; all other fields keep what the
        // constructor gives them.
        return new HTMLchunk(true)
        {
            oType = HTMLchunkType.Text,
            oHTML = text
        };
    }
}

/// <summary>
/// Input state for one split: the buffered body, the open-tag list, the current parser chunk and an
/// initially empty builder list.
/// </summary>
internal class StoreChunkBuilderSetup
{
    /// <summary>
    /// Words are w elements whose fp attribute holds a file position; the spaces between them are
    /// ws elements. The last word is written with numeric character references, while the current
    /// chunk holds the same words as plain text. Several bodies end with elements left unclosed;
    /// case ten ends right after "trzy." with both div and p still open.
    /// </summary>
    public string BodyContent
    {
        get;
        set;
    }
    /// <summary>
    /// Each entry is a tag name plus its exact opening markup, listed outermost first. In cases
    /// seven and ten the body ends with elements still open, and the list names exactly those
    /// elements. In other cases it does not match the elements open at the cut: case one lists p.y
    /// while the cut falls inside p.x.
    /// </summary>
    public List<(string tagName, string tagCode)> TagsOpenedInBody
    {
        get;
        set;
    }
    /// <summary>
    /// Set per case through a separate factory call, so each case gets its own chunk object.
    /// </summary>
    public HTMLchunk CurrentChunk
    {
        get;
        set;
    }
    /// <summary>
    /// Pairs a chunk builder with a file position. It is created empty for every setup and has no
    /// setter, so the list can be filled but not replaced. No case adds entries, so every split
    /// starts with no builders recorded.
    /// </summary>
    public List<(ProcessedChapterChunk.Builder builder, int filePosition)> ChunkBuilders { get; } = new();
}

/// <summary>
/// State expected once the split has run on the matching setup.
/// </summary>
internal class StoreChunkBuilderExpectedState
{
    /// <summary>
    /// The stored chunk holds the body up to and including the period word, followed by closing
    /// tags. Closing tags written right after that word in the body are taken over, and any element
    /// still open also gets a closing tag. In case four "trzy." is followed by
    /// "&lt;/p&gt;&lt;/div&gt;" in the body; in case five only "&lt;/p&gt;" follows. Yet both
    /// chunks end with "&lt;/p&gt;&lt;/div&gt;". Case eight, nested two divs deep, ends with three
    /// closing tags.
    /// </summary>
    public string ChunkContent
    {
        get;
        set;
    }
    /// <summary>
    /// The leftover body starts with the opening tags of elements still open at the cut, each with
    /// its original attributes. The markup that followed the cut comes next, including the ws
    /// element before the next word. When nothing is open at the cut, nothing is reopened: case
    /// four's remainder starts directly with p.y, and case nine's is empty. Case seven's is only
    /// "&lt;div&gt;", and case ten's only its two opening tags, since no words follow the period.
    /// </summary>
    public string BodyContent
    {
        get;
        set;
    }
    /// <summary>
    /// Every case expects exactly one stored chunk, and every body has exactly one word ending in a
    /// period.
    /// </summary>
    public int ChunkCount
    {
        get;
        set;
    }
    /// <summary>
    /// Expected size of the open-tag list after the split. It matches the setup size except when
    /// the split closes every listed tag and leaves nothing behind: the ninth case drops to 0. In
    /// the seventh case the remainder is only the reopened "&lt;div&gt;" and the count stays 1.
    /// </summary>
    public int TagOpenInBodyCount
    {
        get;
        set;
    }
    /// <summary>
    /// Two in the cases where words remain in the body after the cut. One in cases seven, nine and
    /// ten, where the period sits on the last word and the remainder holds no w element.
    /// </summary>
    public int TotalFilePositionCountSet
    {
        get;
        set;
    }
}
