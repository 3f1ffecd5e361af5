/*
 * Describes one mp3 for AudioMeta.AddAudioFileSync. Setters reject a negative duration, an empty
 * title and a non-positive size. Unset values stay zero or null, and AddAudioFileSync rejects a
 * zero duration, a zero size and a null title.
 */
using System;

namespace Ralmetra.Core.Audio {
	public sealed class Mp3Data {
		public Mp3Data(int fileIndex) {
            if (fileIndex<0) throw new ArgumentOutOfRangeException($"{nameof(fileIndex)}",fileIndex,"index cannot be negative");
			FileIndex=fileIndex;
		}

		TimeSpan duration;

		public TimeSpan Duration {
			get { return duration; }
			set {
				if(value<TimeSpan.Zero) throw new ArgumentOutOfRangeException($"{nameof(value)}",$"must not be negative {nameof(value)} = {value}");
				duration=value;
			}
		}

		string title;

		public string Title {
			get { return title; }
			set {
				if(string.IsNullOrEmpty(value)) throw new ArgumentNullException($"{nameof(value)}");
				title=value;
			}
		}

		long size;

		public long Size {
			get { return size; }
			set {
				if(value<=0) throw new ArgumentOutOfRangeException($"{nameof(value)}",$"must be positive {nameof(value)} = {value}");
				size=value;
			}
		}

		/// <summary>
		/// Copied to the file's ParentDirName; may be null.
		/// </summary>
		public string DirectoryName { get; set; }

		public int FileIndex { get; }
	}
}
