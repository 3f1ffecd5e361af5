/*
 * Carries a reading position within a chapter file, with word counts and visible word indexes; its
 * values can be set only from inside this assembly.
 */
namespace Ralmetra.Core.Epub.Reader
{
    public class CurrentPositionData
    {
        public int PositionInFile { get; internal set; }

        public int LastVisiblePositionInFile { get; internal set; }

        public int WordsRead { get; internal set; }

        public int PageInChapter { get; internal set; }

        public int WordsTillChunkEnd { get; internal set; }

        public int FirstVisibleWordIndex { get; internal set; }

        public int LastVisibleWordIndex { get; internal set; }
    }
}
