/*
 * Maps between playback seconds in one audio file and positions in an EPUB book, using a table of
 * text positions paired with audio times. The table is kept twice: once in stored position order
 * for lookups by position, and once as a time-sorted copy for lookups by time. Both lookups go
 * through the shared GetLargestLessThan binary search. The copy and the multi-chapter flag are
 * rebuilt after deserialization. Context must be set before MapEpubPosition or a multi-chapter
 * MapReadRegion, because those calls read chapter lengths through it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Ralmetra.Core.Epub;

namespace Ralmetra.Core.Audio
{
    [DataContract]
    public sealed class AudioFileMeta : AudioTocItem
    {
        /// <summary>
        /// Searched by binary search in MapEpubPosition, so the entries need to be in ascending
        /// position order; it must also be non-empty, since the Context setter reads its last
        /// element.
        /// </summary>
        [DataMember(Name = "p")]
        readonly MappedEpubPosition[] byPositions;
        /// <summary>
        /// The end of the last chapter this file covers. It is recomputed whenever a non-null
        /// Context is set.
        /// </summary>
        [DataMember(Name = "e")]
        EpubPosition end;

        [IgnoreDataMember]
        AudioMeta context;

        /// <summary>
        /// Time-sorted copy of byPositions. It is not a data member, so PrepareByTimeTable rebuilds
        /// it after deserialization.
        /// </summary>
        MappedEpubPosition[] byTime;
        /// <summary>
        /// True only when the entries span more than one chapter index; in that case
        /// MapEpubPosition does not interpolate.
        /// </summary>
        bool isMappedToManyEpubFiles;

        /// <summary>
        /// Setting a non-null value recomputes end as the last entry's chapter at full chapter
        /// length, so byPositions must already be assigned.
        /// </summary>
        internal AudioMeta Context
        {
            get { return context; }
            set
            {
                context = value;
                if (value != null)
                {
                    var chapterIdx = byPositions[byPositions.Length - 1].Position.chapterIndex;
                    var chapterInfo = context.GetHtmlInfo(chapterIdx);
                    end = new EpubPosition { chapterIndex = (short) chapterIdx, position = chapterInfo.Length };
                }
            }
        }

        static readonly IComparer<MappedEpubPosition> TimeSorter =
            new Ralmetra.Core.Audio.Sort.MappedTimeComparator();

        internal static readonly IComparer<EpubPosition> RawPositionSorter =
            new Ralmetra.Core.Audio.Sort.EpubPositionComparator();

        [OnDeserialized]
        internal void PrepareByTimeTable(StreamingContext ctx)
        {
            // The null check keeps a table that is already built; only a freshly deserialized
            // object has none.
            if (byTime == null)
            {
                byTime = new MappedEpubPosition[byPositions.Length];
                Array.Copy(byPositions, byTime, byPositions.Length);
                Array.Sort(byTime, TimeSorter);
            }

            // A single entry can never span chapters. With more entries, any chapter index that
            // differs from the first one sets the flag.
            isMappedToManyEpubFiles = byPositions.Length > 1;
            if (isMappedToManyEpubFiles)
            {
                var firstChapter = byPositions[0].Position.chapterIndex;
                isMappedToManyEpubFiles = byPositions.Any(p => p.Position.chapterIndex != firstChapter);
            }
        }

        private AudioFileMeta()
        {
        }
        internal AudioFileMeta(MappedEpubPosition[] p, AudioMeta context, int index)
        {
            byPositions = p;
            Mp3Index = index;
            // Context is set after byPositions on purpose, because its setter reads the last entry
            // to compute end.
            Context = context;
            PrepareByTimeTable(default(StreamingContext));
        }

        public EpubPosition MapTime(TimeSpan time, PositionEstimate estimate)
        {
            // The cast truncates, so 12.9 seconds maps as 12.
            return MapSeconds((int)time.TotalSeconds, estimate);
        }
        public EpubPosition MapSeconds(int seconds, PositionEstimate estimate)
        {
            if (seconds < 0)
                throw new ArgumentOutOfRangeException("seconds", string.Format("must not be negative  seconds = {0}", seconds));

            var i = GetLargestLessThan(seconds, SearchBySeconds, byTime, 0, byTime.Length);
            if (i < 0 || i >= byTime.Length)
                throw new InvalidOperationException("unable to map seconds to epub position. Looks like a bug");

            var entry = byTime[i];
            // An exact time match returns the position whatever the estimate mode.
            if (entry.Time == seconds)
                return entry.Position;

            switch (estimate)
            {
                // Precise keeps the entry at or before the requested second.
                case PositionEstimate.Precise :
                    break;
                case PositionEstimate.Closest :
                    // Closest picks the next entry only when it is strictly nearer. For entries at
                    // 60 and 90 and a request for 80, the distances are 20 and 10, so the 90 entry
                    // wins; a tie keeps the earlier entry.
                    if (i < byTime.Length - 1)
                    {
                        var nextEntry = byTime[i + 1];
                        var prevDiff = Math.Abs(seconds - entry.Time);
                        if (Math.Abs(nextEntry.Time - seconds) < prevDiff)
                            return nextEntry.Position;
                    }
                    break;

                default:
                    throw new ArgumentOutOfRangeException("estimate", string.Format("unsupported position estimation estimate = {0}", estimate));
            }

            return entry.Position;
        }

        int SearchBySeconds(int seconds, MappedEpubPosition pos)
        {
            return seconds.CompareTo(pos.Time);
        }

        public MappedEpubPosition[] GetAllMapped()
        {
            // ToArray returns a new array, so callers cannot reorder the internal table.
            return byPositions.ToArray();
        }

        public int MapEpubPosition(EpubPosition position)
        {
            var result = -1;
            if (position == null)
                throw new ArgumentNullException("position");

            // A position past the end of the last chapter is accepted only if Context reports it
            // mapped, and then it resolves to the last entry.
            if (RawPositionSorter.Compare(position, end) > 0)
            {
                if (!Context.IsMapped(position))
                    throw new ArgumentOutOfRangeException("position", string.Format("position exceeds last file length: {0}, position = {1}", end, position));

                result = byPositions.Length - 1;
            }

            if (result == -1)
                result = GetLargestLessThan(position, SearchByPosition, byPositions, 0, byPositions.Length);

            if (result < 0 || result >= byPositions.Length)
                throw new InvalidOperationException("unable to map position to audio time. Looks like a bug");

            var entry = byPositions[result];
            var entryPosition = entry.Position;

            if (RawPositionSorter.Compare(entryPosition, position) == 0)
                return entry.Time;

            // Offset 0 on either side means a chapter start, so there is nothing to interpolate.
            if (entry.Position.position == 0 || position.position == 0)
                return entry.Time;

            if (position.chapterIndex != entry.Position.chapterIndex)
                return entry.Time;

            if (isMappedToManyEpubFiles)
                return entry.Time;
            // Time is scaled linearly from the chapter start by offset ratio, then rounded and
            // capped at Duration. For an entry at offset 2000 and 100 s, offset 2500 gives
            // round(100 × 2500 / 2000) = 125 s.
            return Math.Min((int)MathExt.RoundAwayFromZero((double)entry.Time * position.position / entry.Position.position), (int)Duration.TotalSeconds);
        }

        public string GetEpubText(EpubPosition position)
        {
            // This is a linear scan for an exact position match; a missing entry or a null Text
            // both give an empty string.
            var entry = byPositions.FirstOrDefault(p => RawPositionSorter.Compare(p.Position, position) == 0);
            return entry == null ? string.Empty : entry.Text ?? string.Empty;
        }

        int SearchByPosition(EpubPosition pos, MappedEpubPosition m)
        {
            return RawPositionSorter.Compare(pos, m.Position);
        }

        public MappedTextRegion[] MapReadRegion(TimeSpan from, TimeSpan to)
        {
            if (from > to)
                throw new ArgumentOutOfRangeException("from", string.Format("value exceeds range end: {0}, from = {1}", to, from));

            return MapReadRegion((int)from.TotalSeconds, (int)to.TotalSeconds);
        }

        public MappedTextRegion[] MapReadRegion(int secondsFrom, int secondsTo)
        {
            if (secondsFrom < 0)
                throw new ArgumentOutOfRangeException("secondsFrom", string.Format("must not be negative secondsFrom = {0}", secondsFrom));
            if (secondsTo < 0)
                throw new ArgumentOutOfRangeException("secondsTo", string.Format("must not be negative secondsTo= {0}", secondsTo));
            if (secondsFrom > secondsTo)
                throw new ArgumentOutOfRangeException("secondsFrom", string.Format("value exceeds range end: {0} secondsFrom = {1}", secondsTo, secondsFrom));
            if (secondsTo > (int)Duration.TotalSeconds)
                throw new ArgumentOutOfRangeException("secondsTo", string.Format("value exceeds audio duration: {0}, secondsTo = {1}", Duration, secondsTo));
            
            var fi = GetLargestLessThan(secondsFrom, SearchBySeconds, byTime, 0, byTime.Length);
            if (fi < 0 || fi >= byTime.Length)
                throw new InvalidOperationException("unable to map secondsFrom to epub position. Looks like a bug");

            var ti = GetLargestLessThan(secondsTo, SearchBySeconds, byTime, 0, byTime.Length);
            if (ti < 0 || ti >= byTime.Length)
                throw new InvalidOperationException("unable to map secondsTo to epub position. Looks like a bug");

            MappedEpubPosition from = byTime[fi];
            MappedEpubPosition to = byTime[ti];

            // When both ends fall in one chapter, a single region is returned.
            if (from.Position.chapterIndex == to.Position.chapterIndex)
                return new MappedTextRegion[]{ new MappedTextRegion(from, to) };

            var byFiles = new System.Collections.Generic.List<MappedTextRegion>();
            // Each chapter before the last one is closed at its full length, stamped with Duration
            // and its word count. The next chapter then opens at offset 0, time 0, until the end
            // chapter is emitted. Chapters 3 to 5 therefore yield three regions.
            while (from.Position.chapterIndex <= to.Position.chapterIndex)
            {
                var chapterInfo = Context.GetHtmlInfo(from.Position.chapterIndex);
                var rangeTo = to;
                if (from.Position.chapterIndex < to.Position.chapterIndex)
                    rangeTo = new MappedEpubPosition(new EpubPosition { chapterIndex = from.Position.chapterIndex, position = chapterInfo.Length }, (int)Duration.TotalSeconds, chapterInfo.WordCount);

                byFiles.Add(new MappedTextRegion(from, rangeTo));
                from = new MappedEpubPosition(new EpubPosition { chapterIndex = (short)(from.Position.chapterIndex + 1) }, 0, 0);
            }

            return byFiles.ToArray();
        }

        /// <summary>
        /// Binary search over [start, end) for the index of the largest entry not greater than
        /// searchFor, with an exact match returning directly. For times [0, 10, 20], a search for
        /// 15 returns 1 and a search for 25 returns 2. A value below the first entry returns 0.
        /// </summary>
        static int GetLargestLessThan<T>(T searchFor,
            Func<T, MappedEpubPosition, int> comparer,
            MappedEpubPosition[] table, int start, int end)
        {
            if (end < start) //search range out of bounds (start >= table.Length)
                return start;

            // The range has narrowed to a single slot. The result is one past it if the entry is
            // smaller than searchFor, otherwise the slot itself.
            if (end == start)
            {
                //сужаем поиск до элемента, который больше или равен искомому 
                //или равен табличному размеру
                if (start < 0 || start >= table.Length)
                    return -1;

                var guess = table[start];
                if (comparer(searchFor, guess) == 1)//guess < searchFor
                    return (start + 1);

                //guess >= searchFor
                return start;
            }

            var mid = (start + end) / 2;
            var value = table[mid];
            var diff = comparer(searchFor, value);
            if (diff == 0)
                return mid;
            if (diff > 0)//table[mid] < searchFor
            {
                // Only mid is left in the range, and it is smaller than searchFor, so it is the
                // answer.
                if (end - start == 1) //ближе уже не получится
                    return mid;

                if (mid == start) //вывих, мешающий выйти на нужный элемент
                {
                    if (mid < table.Length - 1)
                        mid++;
                    else
                        return mid;
                }

                return GetLargestLessThan(searchFor, comparer, table, start: mid, end: end);
            }


            if (mid == end)
                mid--;

            // Searching for a value smaller than table[mid] continues in the lower half, which
            // excludes mid.
            return GetLargestLessThan(searchFor, comparer, table, start: start, end: mid);
        }
    }
}
