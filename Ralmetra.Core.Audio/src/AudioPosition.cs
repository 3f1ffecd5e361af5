/*
 * Result of mapping a book position to audio: an mp3 index, a whole-second offset inside that file
 * and, with the three-argument constructor, the file itself. The two-argument constructor leaves
 * Mp3File null. Both constructors reject a negative index or seconds value.
 */
using System;

namespace Ralmetra.Core.Audio {
	public sealed class AudioPosition {
		public AudioPosition(int index,int seconds,AudioFileMeta mp3) {
			if(index<0) throw new ArgumentOutOfRangeException($"{nameof(index)}",$"must not be negative {nameof(index)} = {index}");
			if(seconds<0) throw new ArgumentOutOfRangeException($"{nameof(seconds)}",$"must not be negative {nameof(seconds)} = {seconds}");
			if(mp3==null) throw new ArgumentNullException($"{nameof(mp3)}");
			Mp3FileIndex=index;
			SecondsOffset=seconds;
			Mp3File=mp3;
		}

        public AudioPosition(int index, int seconds) {
			if(index<0) throw new ArgumentOutOfRangeException($"{nameof(index)}",$"must not be negative {nameof(index)} = {index}");
			if(seconds<0) throw new ArgumentOutOfRangeException($"{nameof(seconds)}",$"must not be negative {nameof(seconds)} = {seconds}");
			Mp3FileIndex=index;
			SecondsOffset=seconds;
		}

		public int Mp3FileIndex { get; private set; }

		public int SecondsOffset { get; private set; }

		public AudioFileMeta Mp3File { get; private set; }

		/// <summary>
		/// The offset is printed in TimeSpan's general short format.
		/// </summary>
		public override string ToString() { return $"mp3={Mp3FileIndex} off={TimeSpan.FromSeconds(SecondsOffset):g}"; }
	}
}
