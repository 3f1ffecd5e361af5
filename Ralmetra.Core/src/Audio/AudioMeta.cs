/*
 * Maps between an audiobook's mp3 files and positions in an EPUB text, in both directions.
 * AddAudioFileSync appends each file's sorted position mapping to fileMeta. At the same time it
 * records that file's start second in audioFilesTime and its first mapped position in
 * audioFilesPosition, so all three lists share indexes. MapTime walks file durations to find the
 * file holding a time, then hands off to that file's MapSeconds; MapEpubPosition scans file start
 * positions, then hands off to that file's MapEpubPosition. Every file lookup goes through the
 * virtual GetAudioMeta, which OptimizedAudioMeta overrides to load files on demand.
 */
namespace Ralmetra.Core.Audio
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Runtime.Serialization;
	using Ralmetra.Core.Audio.Sort;
	using Ralmetra.Core.Epub;
	using Newtonsoft.Json;
	using Newtonsoft.Json.Serialization;

	[DataContract]
	public class AudioMeta
	{
		/// <summary>
		/// Orders each file's mappings before they are stored; AddAudioFileSync takes the first
		/// entry after sorting as that file's start position.
		/// </summary>
		static readonly IComparer<MappedEpubPosition> PositionSorter;
		/// <summary>
		/// Default-constructed position used as the lower bound by both IsMapped(EpubPosition) and
		/// MapEpubPosition.
		/// </summary>
		internal static readonly EpubPosition StartPosition;
		/// <summary>
		/// Shared with OptimizedMetaFile, so JSON from AsJson and the JSON parts of the binary
		/// store both use the short EpubPosition names.
		/// </summary>
		internal static readonly JsonSerializerSettings SerializerOpts;

		[DataMember(Name = "epub")]
		public SpineFileInfo[] epubMeta;

		/// <summary>
		/// Upper bound for mappable positions, set in the public constructor or restored from JSON
		/// or the binary store.
		/// </summary>
		[DataMember(Name = "epubEnd")]
		internal EpubPosition lastPosition;

		/// <summary>
		/// Number of HTML files in container as seen in spine.
		/// </summary>
		public int TextFileCount { get { return epubMeta.Length; } }

		/// <summary>
		/// Gets the content of the html file by it's index in spine.
		/// </summary>
		/// <returns>The file content.</returns>
		/// <param name="spineIndex">Spine index.</param>
		public SpineFileInfo GetHtmlInfo(int spineIndex)
		{
			if (spineIndex < 0)
				throw new ArgumentOutOfRangeException("spineIndex", spineIndex, "must not be negative");

			if (spineIndex >= epubMeta.Length)
				throw new ArgumentOutOfRangeException("spineIndex", spineIndex, string.Format("value exceeds number of registered html files ({0})", epubMeta.Length));

			return epubMeta[spineIndex];
		}

		/// <summary>
		/// All internal file lookups use this hook; the base reads the in-memory list, so an index
		/// out of range throws from the list itself.
		/// </summary>
		protected virtual AudioFileMeta GetAudioMeta(int index)
		{
			return fileMeta[index];
		}


		[DataMember(Name = "audio")]
		internal readonly List<AudioFileMeta> fileMeta = new List<AudioFileMeta>();

		/// <summary>
		/// For each file, the first position of its sorted mapping; entry i belongs to fileMeta[i].
		/// </summary>
		[DataMember(Name = "posIdx")]
		internal List<EpubPosition> audioFilesPosition = new List<EpubPosition>();

		/// <summary>
		/// For each file, the whole seconds of audio that come before it, with fractions truncated.
		/// </summary>
		[DataMember(Name = "timeIdx")]
		internal List<int> audioFilesTime = new List<int>();

		/// <summary>
		/// Number of mp3 files.
		/// </summary>
		public virtual int AudioFileCount { get { return fileMeta.Count; } }

		/// <summary>
		/// Gets the meta information about specific audio file.
		/// </summary>
		/// <returns>The audio file meta.</returns>
		/// <param name="index">Mp3 file order in container.</param>
		public AudioFileMeta GetAudioFile(int index)
		{
			// These checks use the virtual count, so they also hold for OptimizedAudioMeta, whose
			// fileMeta list stays empty.
			if (AudioFileCount == 0)
				throw new InvalidOperationException("no audio files registered");

			if (index < 0)
				throw new ArgumentOutOfRangeException("index", index, "must not be negative");

			if (index >= AudioFileCount)
				throw new ArgumentOutOfRangeException("index", index, "index exceeds number of audio files");

			return GetAudioMeta(index);
		}

		internal AudioMeta()
		{
		}

		[DataMember(Name = "lector")]
		public string Lector { get; internal set; }

		[DataMember(Name = "tts")]
		public bool IsSynthethised { get; internal set; }

		[DataMember(Name = "size")]
		public long TotalAudioSize { get; internal set; }

		[DataMember(Name = "time")]
		public TimeSpan Duration { get; internal set; }

		public virtual AudioTocItem[] Toc { get { return fileMeta.OfType<AudioTocItem>().ToArray(); } }

		/// <summary>
		/// Mp3Index and Context are not read from JSON, so after deserialization each entry gets
		/// its list position and this instance as its owner.
		/// </summary>
		[OnDeserialized]
		void SetupContextRefs(StreamingContext ctx)
		{
			int idx = 0;

			foreach (var e in fileMeta)
			{
				e.Mp3Index = idx;
				e.Context = this;
				idx += 1;
			}
		}

		public AudioMeta(SpineFileInfo[] epub, string lector, bool tts)
		{
			if (epub == null)
				throw new ArgumentNullException("epub");

			if (epub.Length == 0)
				throw new ArgumentException("empty epub meta", "epub");

			// A null lector and an empty lector both raise ArgumentNullException.
			if (string.IsNullOrEmpty(lector))
				throw new ArgumentNullException("lector");

			epubMeta = epub;
			Lector = lector;
			IsSynthethised = tts;

			// For three spine files whose last Length is 500, the end is chapterIndex 3, position
			// 500.
			lastPosition = new EpubPosition
			{
				chapterIndex = (short)epub.Length,
				position = epub[epub.Length - 1].Length
			};
		}

		static AudioMeta()
		{
			PositionSorter = new MappedPositionComparator();
			StartPosition = new EpubPosition();
			SerializerOpts =
				new JsonSerializerSettings
				{
					ContractResolver = new EpubPositionResolver()
				};

		}

		/// <summary>
		/// Mp3Data setters reject bad values but leave unset fields at zero or null, hence the
		/// checks on Duration, Size and Title below.
		/// </summary>
		public void AddAudioFileSync(Mp3Data mp3, IEnumerable<MappedEpubPosition> positions)
		{
			if (mp3 == null)
				throw new ArgumentNullException("mp3");

			if (mp3.Duration == TimeSpan.Zero)
				throw new ArgumentOutOfRangeException("Duration", mp3.Duration, "duration was not set");

			if (mp3.Size == 0)
				throw new ArgumentOutOfRangeException("Size", mp3.Size, "size was not set");

			if (mp3.Title == null)
				throw new ArgumentNullException("Title", "title was not set");

			if (positions == null)
				throw new ArgumentNullException("positions");

			var mapping = positions.ToArray();

			if (mapping.Length == 0)
				throw new ArgumentException("mapping is empty", "positions");

			// Two mappings with the same time, or with the same chapter and offset, make the call
			// fail before any state changes.
			var duplicateTime = mapping.GroupBy(a => a.Time).FirstOrDefault(g => g.Count() > 1)?.FirstOrDefault();

			if (duplicateTime != null)
				throw new ArgumentException(string.Format("mapping contains multiple entries for time={0}", duplicateTime.Time), "positions");

			var duplicateEpubPos = mapping.GroupBy(a => new { spine = a.Position.chapterIndex, pos = a.Position.position }).FirstOrDefault(g => g.Count() > 1)?.FirstOrDefault();

			if (duplicateEpubPos != null)
				throw new ArgumentException(string.Format("mapping contains multiple entries for pos={0}", duplicateEpubPos.Position), "positions");

			Array.Sort(mapping, PositionSorter);

			// Must run before Duration grows: with files of 90 s and 120 s this records 0, then
			// 90.
			audioFilesTime.Add(((int)Duration.TotalSeconds));
			audioFilesPosition.Add(mapping[0].Position);

			TotalAudioSize += mp3.Size;
			Duration += mp3.Duration;

			// fileMeta.Count before Add is the new file's index.
			fileMeta.Add(new AudioFileMeta(mapping, this, fileMeta.Count)
			{
				Size = mp3.Size,
				Duration = mp3.Duration,
				Title = mp3.Title,
				ParentDirName = mp3.DirectoryName
			});
		}

		public bool IsMapped(TimeSpan time)
		{
			// Both ends are inclusive.
			return time >= TimeSpan.Zero && time <= Duration;
		}

		public EpubPosition MapTime(TimeSpan time, PositionEstimate estimate)
		{
			if (AudioFileCount == 0)
				throw new InvalidOperationException("no audio files were added.");

			if (time < TimeSpan.Zero)
				throw new ArgumentOutOfRangeException("time", time, "must not be negative");

			if (time > Duration)
				throw new ArgumentOutOfRangeException("time", time, string.Format("time exceeds entire audiobook duration: {0}", Duration));

			var fileStart = TimeSpan.Zero;
			var idx = 0;
			AudioFileMeta file = null;

			for (int i = 0; i < audioFilesTime.Count; i++)
			{
				if (fileStart > time)
					break;

				var current = GetAudioMeta(i);

				// The first file whose end reaches the time wins, so a time on a boundary stays at
				// the end of the earlier file. With 90 s and 120 s files, 90 s maps to file 0
				// second 90, and 100.7 s maps to file 1 second 10 after truncation.
				if ((fileStart + current.Duration) >= time)
				{
					file = current;
					idx = (int)(time - fileStart).TotalSeconds;
					break;
				}

				fileStart += current.Duration;
			}

			if (file == null)
				throw new InvalidOperationException("failed to find file meta. Looks like a bug");

			return file.MapSeconds(idx, estimate);
		}

		public bool IsMapped(EpubPosition position)
		{
			if (position == null)
				throw new ArgumentNullException("position");

			// True only between StartPosition and lastPosition inclusive, as judged by
			// RawPositionSorter.
			if (AudioFileMeta.RawPositionSorter.Compare(lastPosition, position) < 0)
				return false;

			if (AudioFileMeta.RawPositionSorter.Compare(position, StartPosition) < 0)
				return false;

			return true;
		}

		public AudioPosition MapEpubPosition(EpubPosition position)
		{
			if (AudioFileCount == 0)
				throw new InvalidOperationException("no audio files registered");

			if (position == null)
				throw new ArgumentNullException("position");

			if (position.chapterIndex < 0)
				throw new ArgumentOutOfRangeException("chapterIndex", position.chapterIndex, "must not be negative");

			if (position.position < 0)
				throw new ArgumentOutOfRangeException("position", position.position, "must not be negative");

			if (position.chapterIndex >= epubMeta.Length)
				throw new ArgumentOutOfRangeException("chapterIndex", position.chapterIndex, string.Format("epub file index exceeds number of registered spine files: {0}", epubMeta.Length));

			if (AudioFileMeta.RawPositionSorter.Compare(lastPosition, position) < 0)
				throw new ArgumentOutOfRangeException("position", position, string.Format("position exceeds maximum epub position: {0}", lastPosition));

			if (AudioFileMeta.RawPositionSorter.Compare(position, StartPosition) < 0)
				throw new ArgumentOutOfRangeException("position", position, "position marks place before file start");

			//position before first audio pos
			if (AudioFileMeta.RawPositionSorter.Compare(audioFilesPosition[0], position) > 0)
			{
				return new AudioPosition(0, 0, GetAudioMeta(0));
			}

			AudioFileMeta file = null;
			int index = -1;

			for (int i = 0; i < audioFilesPosition.Count; i++)
			{
				var fileStart = audioFilesPosition[i];

				// Advances while file starts do not compare after the position. A later-starting
				// file stops the scan only if the position has a nonzero offset, the book is
				// synthesized, or the current candidate's start chapter is at or past the
				// position's chapter. So in a recorded book, an offset-0 position is given to the
				// next file rather than to one that began in an earlier chapter.
				if (AudioFileMeta.RawPositionSorter.Compare(fileStart, position) > 0 &&
				    ((position.position != 0) || IsSynthethised || (index != -1 && audioFilesPosition[index].chapterIndex >= position.chapterIndex)))
					break;

				file = GetAudioMeta(i);
				index = i;
			}

			if (file == null)
				throw new InvalidOperationException("failed to map epub position to audio. Looks like a bug.");

			var mapped = file.MapEpubPosition(position);

			return new AudioPosition(index, mapped, file);
		}

		/// <summary>
		/// Zero-pads to the digit count of maxFiles: index 7 with maxFiles 120 uses format D3 and
		/// gives 007.mp3.
		/// </summary>
		public static string GetMp3FileName(int index, int maxFiles)
		{
			var maxDigits = maxFiles.ToString().Length;
			var formatStr = string.Format("D{0}", maxDigits);
			var formatNumber = index.ToString(formatStr);

			return string.Format("{0}.mp3", formatNumber);
		}

		/// <summary>
		/// intended selects indented output.
		/// </summary>
		public string AsJson(bool intended = false)
		{
			return JsonConvert.SerializeObject(this, intended ? Formatting.Indented : Formatting.None, SerializerOpts);
		}

		public static AudioMeta FromJson(string data)
		{
			if (data == null)
				throw new ArgumentNullException("data");

			return JsonConvert.DeserializeObject<AudioMeta>(data, SerializerOpts);
		}
	}
}
