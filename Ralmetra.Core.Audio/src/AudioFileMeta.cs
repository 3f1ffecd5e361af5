/*
 * Maps between play time inside one mp3 and positions in the book's spine files, using a list of
 * sync points. AudioMeta builds it with points already sorted by position and with a context. A
 * second copy sorted by time is built at construction and after deserialization, so both
 * directions use the same binary search, GetLargestLessThan. Setting Context computes the end
 * position of the last mapped chapter, which MapEpubPosition uses to spot queries past this file's
 * text. Times are whole seconds from the start of this mp3.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Ralmetra.Core.Audio.Sort;
using Ralmetra.Core.Epub;
using Math = System.Math;

namespace Ralmetra.Core.Audio {
	[DataContract]
	public sealed class AudioFileMeta : AudioTocItem {
		/// <summary>
		/// Orders sync points by Time; used only to build byTime.
		/// </summary>
		static readonly IComparer<MappedEpubPosition> TimeSorter=new MappedTimeComparator();
		/// <summary>
		/// Compares raw epub positions; AudioMeta also uses it for its range checks.
		/// </summary>
		internal static readonly IComparer<EpubPosition> RawPositionSorter=new EpubPositionComparator();

		/// <summary>
		/// Sync points in epub order. AddAudioFileSync sorts them by position before construction,
		/// and the binary search in MapEpubPosition depends on that order.
		/// </summary>
		[DataMember(Name="p")] readonly MappedEpubPosition[] byPositions;

		/// <summary>
		/// Chapter of the last sync point, with the offset set to that spine file's length;
		/// recomputed whenever Context is set.
		/// </summary>
		[DataMember(Name="e")] EpubPosition end;

		/// <summary>
		/// The same entries as byPositions, sorted by time. This field is not serialized, so
		/// PrepareByTimeTable rebuilds it.
		/// </summary>
		MappedEpubPosition[] byTime;

        /// <summary>
        /// True only when the sync points span more than one spine file; it turns off proportional
        /// estimates in MapEpubPosition.
        /// </summary>
        bool isMappedToManyEpubFiles;

        [IgnoreDataMember] AudioMeta context;

		/// <summary>
		/// A non-null context recalculates end from the context's spine info, so byPositions must
		/// not be empty and its last chapter index must be valid.
		/// </summary>
		internal AudioMeta Context {
			get { return context; }
			set {
				context=value;
				if(value==null) return;
				var lastChapterIdx=byPositions[byPositions.Length-1].Position.chapterIndex; 
				var htmlInfo=context.GetHtmlInfo(lastChapterIdx);
				end=new EpubPosition {chapterIndex=(short)lastChapterIdx,position = htmlInfo.Length};
			}
		}

		/// <summary>
		/// Runs after deserialization and from the constructor. byTime is built only once, but the
		/// flag is recomputed on each call: chapters 2, 2, 3 give true and 2, 2, 2 give false.
		/// </summary>
		[OnDeserialized]
		internal void PrepareByTimeTable(StreamingContext ctx) {
			if(byTime==null) {
				byTime=new MappedEpubPosition[byPositions.Length];
				Array.Copy(byPositions,byTime,byPositions.Length);
				Array.Sort(byTime,TimeSorter);
			}
            isMappedToManyEpubFiles = byPositions.Length > 1;
		    if (isMappedToManyEpubFiles) {
		        var firstChapter = byPositions[0].Position.chapterIndex;
		        isMappedToManyEpubFiles = byPositions.Any(p => p.Position.chapterIndex != firstChapter);
		    }
		}

		AudioFileMeta() { }

		internal AudioFileMeta(MappedEpubPosition[] p,AudioMeta context,int index) {
			byPositions=p;
			Mp3Index=index;
			Context=context;
			// Called directly, since the deserialization hook does not run for this constructor.
			PrepareByTimeTable(default(StreamingContext));
		}

		/// <summary>
		/// Fractions of a second are dropped, so 12.9 s maps like 12 s.
		/// </summary>
		public EpubPosition MapTime(TimeSpan time,PositionEstimate estimate) { return MapSeconds((int)time.TotalSeconds,estimate); }

		/// <summary>
		/// Takes the sync point with the greatest time not above seconds; a time before the first
		/// point falls back to the first point. Closest also checks the next point and uses it only
		/// when it is strictly nearer. For points at 10 and 20 s, 16 s gives the 20 s position and
		/// 15 s keeps the 10 s one.
		/// </summary>
		public EpubPosition MapSeconds(int seconds,PositionEstimate estimate) {
			if(seconds<0) throw new ArgumentOutOfRangeException(nameof(seconds),$"must not be negative  seconds = {seconds}");
			var largestLessThanIndex=GetLargestLessThan(seconds,SearchBySeconds,byTime,0,byTime.Length);
			if(largestLessThanIndex<0 || largestLessThanIndex>=byTime.Length) throw new InvalidOperationException("unable to map seconds to epub position. Looks like a bug");
			var largestLessThan=byTime[largestLessThanIndex];
			if(largestLessThan.Time==seconds) return largestLessThan.Position;
			switch(estimate) {
				case PositionEstimate.Exact: break;
				case PositionEstimate.Closest:
					if(largestLessThanIndex<byTime.Length-1) {
						var nextOffset=byTime[largestLessThanIndex+1];
						int currentDist=Math.Abs(seconds-largestLessThan.Time);
						if(Math.Abs(nextOffset.Time-seconds)<currentDist) return nextOffset.Position;
					}
					break;
				default: throw new ArgumentOutOfRangeException(nameof(estimate),$"unsupported position estimation {nameof(estimate)} = {estimate}");
			}
			return largestLessThan.Position;
		}

		int SearchBySeconds(int seconds,MappedEpubPosition pos) { return seconds.CompareTo(pos.Time); }

		public MappedEpubPosition[] GetAllMapped() => byPositions.ToArray();

		/// <summary>
		/// Positions past end are accepted only if the whole book maps them, and then they use the
		/// last sync point. Otherwise the point at or before the position is used. Its time is
		/// returned unchanged unless the point and the query share a chapter, neither is at offset
		/// 0, and the file covers one chapter.
		/// </summary>
		public int MapEpubPosition(EpubPosition position) {
		    int? notFoundIndex = null;
		    if (position == null) throw new ArgumentNullException(nameof(position));
			if(RawPositionSorter.Compare(position,end)>0) {
				if (!Context.IsMapped(position)) {
					throw new ArgumentOutOfRangeException(nameof(position),$"position exceeds last file length: {end}, {nameof(position)} = {position}");

				}
			    notFoundIndex = byPositions.Length - 1;
			}
			if (notFoundIndex == null)
			{
			    notFoundIndex = GetLargestLessThan(position, SearchByPosition, byPositions, 0, byPositions.Length);
			}
			if(notFoundIndex < 0 || notFoundIndex>=byPositions.Length) throw new InvalidOperationException("unable to map position to audio time. Looks like a bug");

			var result=byPositions[notFoundIndex.Value];
			var found=result.Position;
			switch(RawPositionSorter.Compare(found,position)) {
				case 0: return result.Time;
			}
			if(result.Position.position==0 || position.position==0) return result.Time; //mapped or looking from chapter beginning. no point to estimate

			if(position.chapterIndex!=result.Position.chapterIndex) return result.Time;

		    if (isMappedToManyEpubFiles) {
		        return result.Time;//more than 1 epub part wich can be larger than 1 audio part. no point to estimate
		    }
			// Scales the point's time by the ratio of offsets, capped at this file's duration. A
			// point at 60 s with offset 1200 and a query at offset 1500 give 60*1500/1200 = 75 s.
			// The offset-0 check above keeps the divisor non-zero.
			return Math.Min((int)MathExt.RoundAwayFromZero(((double)result.Time*position.position)/result.Position.position),(int)Duration.TotalSeconds);
		}

		/// <summary>
		/// Returns an empty string when no point has an equal position or its text is null.
		/// </summary>
		public string GetEpubText(EpubPosition position) { return byPositions.FirstOrDefault(p => RawPositionSorter.Compare(p.Position,position) == 0)?.Text??string.Empty; }

		int SearchByPosition(EpubPosition pos,MappedEpubPosition m) { return RawPositionSorter.Compare(pos,m.Position); }

		public MappedTextRegion[] MapReadRegion(TimeSpan from,TimeSpan to) {
			if(from>to) throw new ArgumentOutOfRangeException(nameof(from),$"value exceeds range end: {to}, {nameof(from)} = {from}");
			return MapReadRegion((int)from.TotalSeconds,(int)to.TotalSeconds);
		}

		/// <summary>
		/// Both bounds snap to the sync point at or before them in time. A region inside one
		/// chapter is returned as is. Otherwise there is one region per chapter: a start in chapter
		/// 3 and an end in chapter 5 give three regions. If the start point's chapter comes after
		/// the end point's, the loop never runs and the result is empty.
		/// </summary>
		public MappedTextRegion[] MapReadRegion(int secondsFrom,int secondsTo) {
			if(secondsFrom<0) throw new ArgumentOutOfRangeException(nameof(secondsFrom),$"must not be negative {nameof(secondsFrom)} = {secondsFrom}");
			if(secondsTo<0) throw new ArgumentOutOfRangeException(nameof(secondsTo),$"must not be negative {nameof(secondsTo)}= {secondsTo}");
			if(secondsFrom>secondsTo) throw new ArgumentOutOfRangeException(nameof(secondsFrom),$"value exceeds range end: {secondsTo} {nameof(secondsFrom)} = {secondsFrom}");
			if(secondsTo>(int)Duration.TotalSeconds) throw new ArgumentOutOfRangeException(nameof(secondsTo),$"value exceeds audio duration: {Duration}, {nameof(secondsTo)} = {secondsTo}");
			var rfrom=GetLargestLessThan(secondsFrom,SearchBySeconds,byTime,0,byTime.Length);
			if(rfrom<0 || rfrom>=byTime.Length) throw new InvalidOperationException("unable to map secondsFrom to epub position. Looks like a bug");
			var rto=GetLargestLessThan(secondsTo,SearchBySeconds,byTime,0,byTime.Length);
			if(rto<0 || rto>=byTime.Length) throw new InvalidOperationException("unable to map secondsTo to epub position. Looks like a bug");
			var start=byTime[rfrom];
			// This local hides the field end.
			var end=byTime[rto];
			if(start.Position.chapterIndex==end.Position.chapterIndex)
				return new[]{new MappedTextRegion(start,end)}; //trivial, one spine file

			var results=new List<MappedTextRegion>();
			while(start.Position.chapterIndex<=end.Position.chapterIndex) { //first chapter
				var info=Context.GetHtmlInfo(start.Position.chapterIndex);
				// A synthetic end point takes the whole file duration as its time and the
				// chapter's word count as its word index.
				var finish=end;
				if(start.Position.chapterIndex<end.Position.chapterIndex) //cross-chapter region. map eof
					finish=new MappedEpubPosition(new EpubPosition {chapterIndex=start.Position.chapterIndex,position=info.Length},(int)Duration.TotalSeconds,info.WordCount);

				results.Add(new MappedTextRegion(start,finish));
				start=new MappedEpubPosition(new EpubPosition {chapterIndex=(short)(start.Position.chapterIndex+1)},0,0); // this is offset avr[0]==0, hence no issues with next file
			}
			return results.ToArray();
		}

		/// <summary>
		/// Recursive binary search over table[start..end) for the greatest entry not above
		/// searchFor. Trace for times 0, 10, 20 and searchFor 15: middle index 1 is below, so
		/// search 1..3; index 2 is above, so search 1..2; index 1 is below in a one-wide range, so
		/// the result is 1. A value below every entry yields 0, and callers reject results outside
		/// the table.
		/// </summary>
		static int GetLargestLessThan<T>(T searchFor,Func<T,MappedEpubPosition,int> comparer,MappedEpubPosition[] table,int start,int end) {
			if(end<start) //out of range
				return start;

			if(end==start) { // found a slot
				if(start<0 || start>=table.Length) return -1;
				// Only a comparer result of exactly 1 moves to the next slot, which can equal
				// table.Length.
				return comparer(searchFor,table[start])==1 ? (start+1) : start; // is greater than anyway
			}

			var testIndex=(start+end)/2; // center slot
			var middle=table[testIndex];
			var compared=comparer(searchFor,middle);

			if(compared==0) return testIndex;
			if(compared>0) {
				if(end-start==1) return testIndex;
				if(testIndex==start && testIndex<table.Length-1) ++testIndex;
				else if(testIndex == start) return testIndex;
				return GetLargestLessThan(searchFor,comparer,table,testIndex,end);
			}
			if(testIndex==end) --testIndex;
			return GetLargestLessThan(searchFor,comparer,table,start,testIndex);
		}
	}
}
