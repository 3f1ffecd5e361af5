/*
 * Keeps the mapping for a whole audiobook: spine file info, an AudioFileMeta per mp3, and two
 * parallel indexes holding each mp3's start time and first epub position. Files are appended in
 * play order by AddAudioFileSync, which also sums size and duration. MapTime walks the files by
 * cumulative duration and MapEpubPosition scans the position index; each then hands the local
 * lookup to the chosen AudioFileMeta. JSON goes through Json.NET with EpubPositionResolver, and
 * after loading each file gets its index and back reference restored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Ralmetra.Core.Audio.Sort;
using Ralmetra.Core.Epub;
using Newtonsoft.Json;

namespace Ralmetra.Core.Audio {
	[DataContract]
	public class AudioMeta {
		/// <summary>
		/// Sorts sync points by epub position before they are stored.
		/// </summary>
		static readonly IComparer<MappedEpubPosition> PositionSorter=new MappedPositionComparator();

		/// <summary>
		/// Default position, used as the lower bound of the book.
		/// </summary>
		internal static readonly EpubPosition StartPosition=new EpubPosition();

		internal static readonly JsonSerializerSettings SerializerOpts=new JsonSerializerSettings {ContractResolver=new EpubPositionResolver()};

		[DataMember(Name="epub")] public SpineFileInfo[] epubMeta;

		[DataMember(Name="audio")] internal readonly List<AudioFileMeta> fileMeta=new List<AudioFileMeta>();

		/// <summary>
		/// First epub position of each added mp3, in the order added, parallel to fileMeta.
		/// </summary>
		[DataMember(Name="posIdx")] internal List<EpubPosition> audioFilesPosition=new List<EpubPosition>();

		/// <summary>
		/// Start of each mp3 in whole seconds from the beginning of the book: files of 100 s and 50
		/// s give 0 and 100.
		/// </summary>
		[DataMember(Name="timeIdx")] internal List<int> audioFilesTime = new List<int>();

		/// <summary>
		/// Upper bound for IsMapped and MapEpubPosition: chapterIndex equal to the spine count,
		/// with the last spine file's length as the offset.
		/// </summary>
		[DataMember(Name="epubEnd")] internal EpubPosition lastPosition;

		internal AudioMeta() { }

		[DataMember(Name="lector")] public string Lector { get; internal set; }

		[DataMember(Name="tts")] public bool IsSynthethised { get; internal set; }

		[DataMember(Name="size")] public long TotalAudioSize { get; internal set; }

		[DataMember(Name="time")] public TimeSpan Duration { get; internal set; }

		public AudioMeta(SpineFileInfo[] epub,string lector,bool tts) {
			if(epub==null) throw new ArgumentNullException(nameof(epub));
			if(epub.Length==0) throw new ArgumentException("empty epub meta",nameof(epub));
			if(string.IsNullOrEmpty(lector)) throw new ArgumentNullException(nameof(lector));
			epubMeta=epub;
			Lector=lector;
			IsSynthethised=tts;
			lastPosition=new EpubPosition {chapterIndex=(short)epub.Length,position=epub[epub.Length-1].Length};
		}

		public int TextFileCount { get { return epubMeta.Length; } }

		public SpineFileInfo GetHtmlInfo(int spineIndex) {
			if(spineIndex<0) throw new ArgumentOutOfRangeException($"{nameof(spineIndex)}",spineIndex,"must not be negative");
			if(spineIndex>=epubMeta.Length) throw new ArgumentOutOfRangeException($"{nameof(spineIndex)}",spineIndex,$"value exceeds number of registered html files ({epubMeta.Length})");
			return epubMeta[spineIndex];
		}

		/// <summary>
		/// Virtual, and the only way GetAudioFile, MapTime and MapEpubPosition read files.
		/// </summary>
		protected virtual AudioFileMeta GetAudioMeta(int index) { return fileMeta[index]; }

		public virtual int AudioFileCount { get { return fileMeta.Count; } }

		public AudioFileMeta GetAudioFile(int index) {
			if(AudioFileCount==0) throw new InvalidOperationException("no audio files registered");
			if(index<0) throw new ArgumentOutOfRangeException($"{nameof(index)}",index,"must not be negative");
			if(index>=AudioFileCount) throw new ArgumentOutOfRangeException($"{nameof(index)}",index,$"index exceeds number of audio files");
			return GetAudioMeta(index);
		}

		public virtual AudioTocItem[] Toc { get { return fileMeta.OfType<AudioTocItem>().ToArray(); } }

		/// <summary>
		/// Rejects missing mp3 data, an empty mapping, and two points sharing a time or sharing a
		/// chapter and offset. The start time is recorded before Duration grows, so it is this
		/// file's offset in the book. The new file's index is the count before adding.
		/// </summary>
		public void AddAudioFileSync(Mp3Data mp3,IEnumerable<MappedEpubPosition> positions) {
			if(mp3==null) throw new ArgumentNullException($"{nameof(mp3)}");
			if(mp3.Duration==TimeSpan.Zero) throw new ArgumentOutOfRangeException($"{nameof(mp3.Duration)}",mp3.Duration,"duration was not set");
			if(mp3.Size==0) throw new ArgumentOutOfRangeException($"{nameof(mp3.Size)}",mp3.Size,"size was not set");
			if(mp3.Title==null) throw new ArgumentNullException($"{nameof(mp3.Title)}","title was not set");
			if(positions==null) throw new ArgumentNullException($"{nameof(positions)}");
			var mapped=positions.ToArray();
			if(mapped.Length==0) throw new ArgumentException("mapping is empty",nameof(positions));
			var findDups=mapped.GroupBy(a => a.Time).FirstOrDefault(g => g.Count()>1)?.FirstOrDefault();
			if(findDups!=null) throw new ArgumentException($"mapping contains multiple entries for time={findDups.Time}",nameof(positions));
			var testPosCollision=mapped.GroupBy(a => new {pos=a.Position.chapterIndex,offset=a.Position.position}).FirstOrDefault(g => g.Count()>1)?.FirstOrDefault();
			if(testPosCollision!=null) throw new ArgumentException($"mapping contains multiple entries for pos={testPosCollision.Position}",nameof(positions));
			Array.Sort(mapped,PositionSorter);
			audioFilesTime.Add((int)Duration.TotalSeconds);
			audioFilesPosition.Add(mapped[0].Position);
			TotalAudioSize+=mp3.Size;
			Duration+=mp3.Duration;
			fileMeta.Add(new AudioFileMeta(mapped,this,fileMeta.Count) {Size=mp3.Size,Duration=mp3.Duration,Title=mp3.Title,ParentDirName=mp3.DirectoryName});
		}

		/// <summary>
		/// Inclusive at both ends, so the exact book duration counts as mapped.
		/// </summary>
		public bool IsMapped(TimeSpan time) { return time>=TimeSpan.Zero && time<=Duration; }

		public EpubPosition MapTime(TimeSpan time,PositionEstimate estimate) {
			if(AudioFileCount==0) throw new InvalidOperationException("no audio files were added.");
			if(time<TimeSpan.Zero) throw new ArgumentOutOfRangeException($"{nameof(time)}",time,"must not be negative");
			if(time>Duration) throw new ArgumentOutOfRangeException(nameof(time),time,$"time exceeds entire audiobook duration: {Duration}");
			var start=TimeSpan.Zero;
			var localTimeSec=0;
			AudioFileMeta file=null;
			// Adds up durations until a file ends at or after time; a time on a boundary goes to
			// the earlier file, at its end. With files of 100 s and 50 s, 100 s maps to file 0 at
			// 100 s and 120 s maps to file 1 at 20 s.
			for(var i=0;i<audioFilesTime.Count;i++) {
				var cs=start;
				if(cs>time) break;
				var f=GetAudioMeta(i);
				if(cs+f.Duration>=time) {
					file=f;
					localTimeSec=(int)(time-cs).TotalSeconds;
					break;
				}
				start+=f.Duration;
			}
			if(file==null) throw new InvalidOperationException("failed to find file meta. Looks like a bug");
			return file.MapSeconds(localTimeSec,estimate);
		}

		/// <summary>
		/// Both bounds are inclusive.
		/// </summary>
		public bool IsMapped(EpubPosition position) {
			if(position==null) throw new ArgumentNullException(nameof(position));
			if(AudioFileMeta.RawPositionSorter.Compare(lastPosition,position)<0) return false; // after the end
			if(AudioFileMeta.RawPositionSorter.Compare(position,StartPosition)<0) return false; // before the start
			return true;
		}

		public AudioPosition MapEpubPosition(EpubPosition position) {
			if(AudioFileCount==0) throw new InvalidOperationException("no audio files registered");
			if(position==null) throw new ArgumentNullException(nameof(position));
			if(position.chapterIndex<0) throw new ArgumentOutOfRangeException($"{nameof(position.chapterIndex)}",position.chapterIndex,"must not be negative");
			if(position.position<0) throw new ArgumentOutOfRangeException($"{nameof(position.position)}",position.position,"must not be negative");
			if(position.chapterIndex>=epubMeta.Length) throw new ArgumentOutOfRangeException($"{nameof(position.chapterIndex)}",position.chapterIndex,$"epub file index exceeds number of registered spine files: {epubMeta.Length}");
			if(AudioFileMeta.RawPositionSorter.Compare(lastPosition,position)<0) throw new ArgumentOutOfRangeException($"{nameof(position)}",position,$"position exceeds maximum epub position: {lastPosition}");
			if(AudioFileMeta.RawPositionSorter.Compare(position,StartPosition)<0) throw new ArgumentOutOfRangeException($"{nameof(position)}",position,"position marks place before file start");
			// Positions before the first file's first sync point map to the start of file 0.
			if(AudioFileMeta.RawPositionSorter.Compare(audioFilesPosition[0],position)>0) return new AudioPosition(0,0,GetAudioMeta(0));
			AudioFileMeta file=null;
			var fileIndex=-1;
			for(var i=0;i<audioFilesPosition.Count;i++) {
				var cp=audioFilesPosition[i];
				// Keeps the last file whose first position is not after the query. A
				// later-starting file is still taken if the query is at offset 0, the book is not
				// synthesized, and the file taken so far starts in an earlier chapter. A
				// chapter-start query thus moves forward to the next file.
				if(AudioFileMeta.RawPositionSorter.Compare(cp,position)>0 && (position.position!=0 || IsSynthethised || (fileIndex!=-1 && audioFilesPosition[fileIndex].chapterIndex>=position.chapterIndex))) break; // last hit
				file=GetAudioMeta(i);
				fileIndex=i;
			}
			if(file==null) throw new InvalidOperationException("failed to map epub position to audio. Looks like a bug.");
			var secs=file.MapEpubPosition(position);
			return new AudioPosition(fileIndex,secs,file);
		}

		/// <summary>
		/// Zero-pads index to the digit count of maxFiles: index 7 with 120 files gives 007.mp3.
		/// </summary>
		public static string GetMp3FileName(int index,int maxFiles) {
			var digits=maxFiles.ToString().Length;
			var format=$"D{digits}";
			var idxFmt=index.ToString(format);
			return $"{idxFmt}.mp3";
		}

		/// <summary>
		/// Mp3Index and Context are not serialized, so they are restored here in list order;
		/// setting Context also recomputes each file's end.
		/// </summary>
		[OnDeserialized]
		void SetupContextRefs(StreamingContext ctx) {
			var i=0;
			foreach(var f in fileMeta) {
				f.Mp3Index=i;
				f.Context=this;
				++i;
			}
		}

		/// <summary>
		/// intended set to true gives indented output; member names come from the DataMember
		/// attributes and the resolver.
		/// </summary>
		public string AsJson(bool intended=false) { return JsonConvert.SerializeObject(this,intended ? Formatting.Indented : Formatting.None,SerializerOpts); }

		public static AudioMeta FromJson(string data) {
			if(data==null) throw new ArgumentNullException(nameof(data));
			return JsonConvert.DeserializeObject<AudioMeta>(data,SerializerOpts);
		}
	}
}
