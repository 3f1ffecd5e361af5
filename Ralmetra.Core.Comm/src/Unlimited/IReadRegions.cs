/*
 * Declares a contract over read regions. It covers word counts for the current session and in
 * total, a settable dirty flag, a Lock and Unlock pair, a string round trip through Parse and
 * Serialize, and chapter queries keyed by a short index.
 */
namespace Ralmetra.Core.Comm.Unlimited {
    public interface IReadRegions {

        int CurrentSessionWordsRead { get; }


        int TotalWordsRead { get; }


        bool IsDirty { get; set; }


        /// <summary>
        /// The value is nullable, so callers must handle the case where it has no value.
        /// </summary>
        System.Nullable<System.DateTime> TimeStampUtc { get; }


        void Lock();


        void Unlock();


        void ResetCurrentSession();


        void Parse(string data, bool throwOnSerializationError);


        string Serialize();


        void AddReadWords(int words);


        bool IsChapterFullyRead(short idx);


        void EnteredChapter(short idx, int totalWordCount);


        void MarkAsFullyRead(ChapterRegion ch);


        int ReadWords(int firstWordIdx, int lastWordIdx);


        int ReadWords(int firstWordIdx, int lastWordIdx, bool flexibleTotalWords);


        IReadRegions Diff(IReadRegions regions);


        FullyReadChapter[] GetFullChapters();


        ChapterRegion[] GetPartialChapters();
    }
}
