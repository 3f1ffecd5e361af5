// Stand-in for the Majestic12 HTML parser (not served as a package): the kinds of chunk it returns.
// The callers spell the names both ways (Text and TEXT ...); both name the same value.
namespace Majestic12
{
    public enum HTMLchunkType
    {
        Text = 0,
        OpenTag = 1,
        CloseTag = 2,
        Script = 3,
        Comment = 4,

        TEXT = Text,
        OPENTAG = OpenTag,
        CLOSETAG = CloseTag,
        SCRIPT = Script,
    }
}
