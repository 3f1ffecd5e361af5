using System.Text;
using Ralmetra.Viewer.Font.TTF;

namespace Ralmetra.Tests.Parts.Viewer;

/// <summary>
/// The font name reader on small font files written here: the head table's style bits and the
/// name table's family, subfamily and full name, a Windows record winning over a Macintosh one.
/// </summary>
public class TtfMetaReaderTests
{
    private string _dir;

    [SetUp]
    public void SetUp() => _dir = Directory.CreateTempSubdirectory("ttf").FullName;

    [TearDown]
    public void TearDown() => Directory.Delete(_dir, true);

    private static void Word(List<byte> b, int v) => b.AddRange(new[] { (byte)(v >> 8), (byte)v });

    private static void Dword(List<byte> b, uint v) => b.AddRange(new[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v });

    /// <summary>An sfnt file with a head table (macStyle given) and a name table of (platform, name id, text).</summary>
    internal static byte[] Font(uint version, int macStyle, params (int platform, int id, string text)[] names)
    {
        var head = new byte[54];
        head[44] = (byte)(macStyle >> 8);
        head[45] = (byte)macStyle;
        var strings = new List<byte>();
        var name = new List<byte>();
        Word(name, 0);
        Word(name, names.Length);
        Word(name, 6 + 12 * names.Length);
        foreach (var (platform, id, text) in names)
        {
            var bytes = platform == 3 ? Encoding.BigEndianUnicode.GetBytes(text) : Encoding.ASCII.GetBytes(text);
            Word(name, platform);
            Word(name, platform == 3 ? 1 : 0);
            Word(name, platform == 3 ? 0x409 : 0);
            Word(name, id);
            Word(name, bytes.Length);
            Word(name, strings.Count);
            strings.AddRange(bytes);
        }

        name.AddRange(strings);
        var file = new List<byte>();
        Dword(file, version);
        Word(file, 2);
        file.AddRange(new byte[6]);
        var offset = 12 + 2 * 16;
        foreach (var (tag, table) in new[] { (0x68656164u, head), (0x6E616D65u, name.ToArray()) })
        {
            Dword(file, tag);
            Dword(file, 0);
            Dword(file, (uint)offset);
            Dword(file, (uint)table.Length);
            offset += table.Length;
        }

        file.AddRange(head);
        file.AddRange(name);
        return file.ToArray();
    }

    private string Write(string fileName, byte[] content)
    {
        var path = Path.Combine(_dir, fileName);
        File.WriteAllBytes(path, content);
        return path;
    }

    [Test]
    public void ReadFiles_ReadsNamesAndStyle_WindowsNamesOverMacintoshOnes()
    {
        var path = Write("Serif.otf", Font(0x4F54544F, 0x3, (1, 1, "Mac Serif"), (1, 4, "Mac Serif Bold"), (3, 1, "Serif"), (3, 2, "Bold Italic"), (3, 4, "Serif Bold Italic")));

        var meta = new TtfMetaReader().ReadFiles(new[] { path }).Single();

        Assert.AreEqual((path, true, true, "Serif", "Bold Italic", "Serif Bold Italic", (bool?)true, (bool?)true),
            (meta.FullPath, meta.HasValidHeader, meta.HasAllSupportedTables, meta.FontFamily, meta.FontSubfamily, meta.FontName, meta.IsBold, meta.IsItalic));
    }

    [Test]
    public void ReadFiles_SkipsMissingFiles_AndMarksOthersWithoutAValidHeader()
    {
        var notAFont = Write("readme.ttf", Encoding.ASCII.GetBytes("not a font at all"));
        var cutOff = Write("Cut.ttf", Font(0x00010000, 0, (3, 1, "Cut")).Take(20).ToArray());

        var metas = new TtfMetaReader().ReadFiles(new[] { Path.Combine(_dir, "missing.ttf"), notAFont, cutOff }).ToList();

        Assert.AreEqual(new[] { (notAFont, false, false), (cutOff, true, false) },
            metas.Select(m => (m.FullPath, m.HasValidHeader, m.HasHeadTable || m.HasNameTable)));
    }
}
