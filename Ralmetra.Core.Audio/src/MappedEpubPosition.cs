/*
 * One sync point between text and audio: an epub position, the second within an mp3 where it is
 * read, the word index there, and optional text. The constructor rejects a null position and any
 * negative time, word index, chapter or offset. Members are set only there or by deserialization.
 */
using System;
using System.Runtime.Serialization;
using Ralmetra.Core.Epub;

namespace Ralmetra.Core.Audio {
	[DataContract]
	public sealed class MappedEpubPosition {
		public MappedEpubPosition(EpubPosition p,int t,int w,string txt=null) {
			if(p==null) throw new ArgumentNullException($"{nameof(p)}");
			if(t<0) throw new ArgumentOutOfRangeException($"{nameof(t)}",$"must not be negative {nameof(t)} = {t}");
			if(w<0) throw new ArgumentOutOfRangeException($"{nameof(w)}",$"must not be negative {nameof(w)} = {w}");
			if(p.chapterIndex<0) throw new ArgumentOutOfRangeException($"{nameof(p.chapterIndex)}",$"must not be negative = p.chapterIndex = {p.chapterIndex}");
			if(p.position<0) throw new ArgumentOutOfRangeException($"{nameof(p.position)}",$"must not be negative p.position = {p.position}");
			Position=p;
			Time=t;
			Text=txt;
			WordIndex=w;
		}

		[DataMember(Name="p")] public EpubPosition Position { get; private set; }

		/// <summary>
		/// Seconds relative to the start of one mp3, not the whole book.
		/// </summary>
		[DataMember(Name="t")] public int Time { get; private set; }

		[DataMember(Name="w")] public int WordIndex { get; private set; }

		[DataMember(Name="txt")] public string Text { get; private set; }

		public override string ToString() { return $"[spine:{Position.chapterIndex} off:{Position.position} word:{WordIndex}] => {Time} ('{Text}')"; }
	}
}
