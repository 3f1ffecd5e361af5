/*
 * Stores audio metadata in a binary file and reads it back lazily: the header and basic fields
 * load when an OptimizedAudioMeta is built, while each per-file AudioFileMeta is read only when
 * requested. Save writes the 'ATM' marker, a header with one int32 offset slot per audio file, the
 * basic fields in a fixed order, then each file meta, going back to fill its slot with the
 * position where it starts. OptimizedMetaFile owns the reader and a lock shared by its two read
 * paths. OptimizedAudioMeta keeps a small cache of recently read file metas on top of it.
 * StreamExt checks a stream for the marker before it is handed over.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ralmetra.Core.Epub;
using Newtonsoft.Json;

namespace Ralmetra.Core.Audio
{
    /// <summary>
    /// Optimized version of AudioMeta class - ensures fast data preview, optimized memory consumption.
    /// All the fields must be serializable, as they are saved on file as json objects.
    /// [Optimized format encoder] - allows on-demand deserialization of heavy objects, it makes loading
    /// AudioMeta faster
    /// </summary>
    public sealed class OptimizedAudioMeta : AudioMeta, IDisposable
    {
        /// <summary>
        /// Maximum number of file metas kept in the cache; 0 turns caching off. The constructor
        /// rejects negative values.
        /// </summary>
        private readonly int cacheSize;
        private readonly OptimizedMetaFile file;
        private AudioTocItem[] _tocInternal;

        /// <summary>
        /// cache and cacheKeys are always updated together; cacheKeys keeps insertion order, so the
        /// first-added key wins ties during eviction.
        /// </summary>
        private readonly Dictionary<int, AudioFileMeta> cache = new Dictionary<int, AudioFileMeta>(3);
        private readonly List<int> cacheKeys = new List<int>(3);


        // file format: 'ATM' + int32 header_len + int32 audiofiles_count + int32[audiofiles_count] audio_file_data_offs + [basic data] + [audio file meta]...
        // primitive values are written as raw binary values, other objects as length-prefixed json strings

        public override int AudioFileCount { get { return file.AudioFileCount; } }

        /// <summary>
        /// Setting a non-null array renumbers every item's Mp3Index to its position in the array,
        /// so the third item gets 2. FillBasicData assigns the table of contents through this
        /// setter.
        /// </summary>
        internal AudioTocItem[] TocInternal
        {
            get { return _tocInternal; }
            set
            {
                _tocInternal = value;
                if (_tocInternal == null) return;
                FillIndexes();
            }
        }

        private void FillIndexes()
        {
            for (int i = 0; i < _tocInternal.Length; i++)
                _tocInternal[i].Mp3Index = i;
        }

        public override AudioTocItem[] Toc { get { return TocInternal; } }

        /// <summary>
        /// Returns the cached entry if there is one. Otherwise it reads the entry from the file,
        /// sets its Context to this object, and caches it unless cacheSize is 0.
        /// </summary>
        protected override AudioFileMeta GetAudioMeta(int index)
        {
            AudioFileMeta value;
            if (cache.TryGetValue(index, out value))
                return value;

            value = file.ReadMeta(index);
            value.Context = this;

            if (cacheSize == 0)
                return value;

            // update cache
            if (cacheSize == cacheKeys.Count)
            {
                // Despite the variable name, this picks the key farthest from the requested index.
                // With keys {2, 5, 9} and index 6, the distances are 4, 1 and 3, so 2 is evicted.
                int closest = cacheKeys.OrderByDescending(c => Math.Abs(c - index)).First();
                cacheKeys.Remove(closest);
                cache.Remove(closest);
            }

            cacheKeys.Add(index);
            cache[index] = value;

            return value;
        }

        /// <summary>
        /// Reads the header and the basic fields at once, starting at the stream's current
        /// position. The stored offsets are absolute, so the marker must sit at position 0.
        /// </summary>
        public OptimizedAudioMeta(Stream input, int cacheSize = 3)
        {
            if (input == null) throw new ArgumentNullException("input");
            if (!input.CanRead) throw new ArgumentException("readable stream is required", "input");
            if (!input.CanSeek) throw new ArgumentException("seekable stream is required", "input");
            if (cacheSize < 0) throw new ArgumentOutOfRangeException("cacheSize", cacheSize, "must not be negative");

            file = new OptimizedMetaFile(input);
            file.FillBasicData(this);
            this.cacheSize = cacheSize;
        }

        /// <summary>
        /// Disposing the BinaryReader also closes the input stream, because the reader was not
        /// created with leaveOpen.
        /// </summary>
        public void Dispose()
        {
            file.Dispose();
        }

        /// <summary>
        /// The output must be seekable because each file meta's offset is written back into the
        /// header after the data before it.
        /// </summary>
        public static void Store(AudioMeta meta, Stream output)
        {
            if (meta == null) throw new ArgumentNullException("meta");
            if (output == null) throw new ArgumentNullException("output");
            if (!output.CanWrite) throw new ArgumentException("expected writeable stream", "output");
            if (!output.CanSeek) throw new ArgumentException("expected seekable stream", "output");

            OptimizedMetaFile.Save(meta, output);
        }
    }

    /// <summary>
    /// added in optimized mode
    /// </summary>
    internal class OptimizedMetaFile : IDisposable
    {
        private readonly BinaryReader reader;
        private readonly object _readLock = new object();
        internal static readonly byte[] StartSeq = new[] { (byte)'A', (byte)'T', (byte)'M' };

        internal OptimizedMetaFile(Stream stream)
        {
            if (stream == null) throw new ArgumentNullException("stream");

            // UTF8 matches the encoding Save uses, so length-prefixed strings read back unchanged.
            reader = new BinaryReader(stream, System.Text.Encoding.UTF8);
            ParseFile();
        }

        /// <summary>
        /// Reads the marker, the header length, the file count and the offset table, in that order.
        /// A wrong marker throws InvalidOperationException. Afterwards the stream sits just past
        /// the offset table.
        /// </summary>
        private void ParseFile()
        {
            if (!reader.ReadBytes(3).SequenceEqual(StartSeq))
            {
                // probably not optimized file?
                throw new InvalidOperationException("file header does not match expected 'ATS'");
            }
            HeaderLen = reader.ReadInt32();
            AudioFileCount = reader.ReadInt32();
            AudioFileMetaOffsets = new int[AudioFileCount];
            for (int i = 0; i < AudioFileCount; i++)
                AudioFileMetaOffsets[i] = reader.ReadInt32();
        }

        /// <summary>
        /// Fills all basic data (other than AudioFileMeta) from the underling stream
        /// </summary>
        /// <param name="meta"></param>
        internal void FillBasicData(OptimizedAudioMeta meta)
        {
            lock (_readLock)
            {
                if (reader.BaseStream.Position != DataStartPosition)
                    reader.BaseStream.Position = DataStartPosition;

                // These reads must follow exactly the order and types Save writes, because the
                // fields carry no names or tags.
                meta.Duration = Deserialize<TimeSpan>(reader);
                meta.IsSynthethised = Deserialize<bool>(reader);
                meta.Lector = Deserialize<string>(reader);
                meta.TotalAudioSize = Deserialize<long>(reader);
                meta.TocInternal = Deserialize<AudioTocItem[]>(reader);
                meta.audioFilesPosition = Deserialize<List<EpubPosition>>(reader);
                meta.audioFilesTime = Deserialize<List<int>>(reader);
                meta.epubMeta = Deserialize<SpineFileInfo[]>(reader);
                meta.lastPosition = Deserialize<EpubPosition>(reader);
            }
        }

        public void Dispose()
        {
            reader.Dispose();
        }

        public int[] AudioFileMetaOffsets { get; private set; }
        public int HeaderLen { get; private set; }
        public int AudioFileCount { get; private set; }

        /// <summary>
        /// The header length counts the bytes after the 3-byte marker. With 2 audio files,
        /// HeaderLen is (2 + 2) * 4 = 16, so the data starts at byte 19.
        /// </summary>
        private int DataStartPosition { get { return HeaderLen + StartSeq.Length; } }



        /// <summary>
        /// The lock keeps the seek and the read together when callers run concurrently. An idx
        /// outside the offset table throws from the array access.
        /// </summary>
        public AudioFileMeta ReadMeta(int idx)
        {
            AudioFileMeta result = null;
            lock (_readLock)
            {
                int offset = AudioFileMetaOffsets[idx];
                if (reader.BaseStream.Position != offset)
                    reader.BaseStream.Position = offset;
                result = Deserialize<AudioFileMeta>(reader);
            }
            return result;
        }

        internal static void Save(AudioMeta meta, Stream output)
        {
            // write header
            BinaryWriter writer = new BinaryWriter(output, System.Text.Encoding.UTF8);
            writer.Write(StartSeq); // file start
            // Two int32 fields (this length and the count) plus one int32 slot per file. With 2
            // files that is 16.
            writer.Write((meta.AudioFileCount + 2) * 4); // header len
            writer.Write(meta.AudioFileCount);

            // write audio file offsets placeholders:
            for (int i = 0; i < meta.AudioFileCount; i++)
                writer.Write((int)0);

            // write basic data
            Serialize(meta.Duration, writer);
            Serialize(meta.IsSynthethised, writer);
            // Lector goes through the raw string path, and BinaryWriter throws on a null string.
            Serialize(meta.Lector, writer);
            Serialize(meta.TotalAudioSize, writer);
            Serialize(meta.Toc, writer);
            Serialize(meta.audioFilesPosition, writer);
            Serialize(meta.audioFilesTime, writer);
            Serialize(meta.epubMeta, writer);
            Serialize(meta.lastPosition, writer);

            // write audio file meta
            for (int i = 0; i < meta.fileMeta.Count; i++)
            {
                // Slot i sits after the marker and the two int32 fields. With i = 1 that is 3 + 8
                // + 4 = 15.
                int header_offset = StartSeq.Length + 8 + i * 4;
                output.Position = header_offset;
                // Before this meta is appended, the current length is where it will start. The
                // value is stored as int32.
                writer.Write((int)output.Length);
                output.Seek(0, SeekOrigin.End);
                Serialize(meta.fileMeta[i], writer);
            }
        }

        /// <summary>
        /// bool, int, long and string are written as raw binary values, string with a length
        /// prefix. Every other type, TimeSpan included, is written as a length-prefixed compact
        /// JSON string.
        /// </summary>
        private static void Serialize<T>(T item, BinaryWriter writer)
        {
            if (typeof(T) == typeof(bool)) { writer.Write((bool)(object)item); return; }
            if (typeof(T) == typeof(int)) { writer.Write((int)(object)item); return; }
            if (typeof(T) == typeof(long)) { writer.Write((long)(object)item); return; }
            if (typeof(T) == typeof(string)) { writer.Write((string)(object)item); return; }

            string json = JsonConvert.SerializeObject(item, Formatting.None, AudioMeta.SerializerOpts);
            writer.Write(json);
        }

        /// <summary>
        /// Mirrors Serialize, so each value must be read back with the same T it was written with.
        /// </summary>
        private static T Deserialize<T>(BinaryReader reader)
        {
            if (typeof(T) == typeof(bool)) { return (T)(object)reader.ReadBoolean(); }
            if (typeof(T) == typeof(int)) { return (T)(object)reader.ReadInt32(); }
            if (typeof(T) == typeof(long)) { return (T)(object)reader.ReadInt64(); }
            if (typeof(T) == typeof(string)) { return (T)(object)reader.ReadString(); }

            var json = reader.ReadString();
            return JsonConvert.DeserializeObject<T>(json, AudioMeta.SerializerOpts);
        }
    }

    /// <summary>
    /// Stored in the epubMeta JSON under the short keys "w" and "l". The constructor keeps 0 &lt;=
    /// w &lt;= l with l &gt; 0.
    /// </summary>
    [System.Runtime.Serialization.DataContract]
    public sealed class SpineFileInfo
    {
        // word count:
        [System.Runtime.Serialization.DataMember(Name = "w")]
        public int WordCount { get; private set; }

        [System.Runtime.Serialization.DataMember(Name = "l")]
        public int Length { get; private set; }

        public SpineFileInfo(int w, int l)
        {
            if (w < 0)
                throw new ArgumentOutOfRangeException("w", string.Format("must not be negative w = {0}", w));

            if (l <= 0)
                throw new ArgumentOutOfRangeException("l", string.Format("must be positive l = {0}", l));

            if (w > l)
                throw new ArgumentOutOfRangeException("w", string.Format("number of words cannot exceed file length: {0} , w = {1}", l, w));

            WordCount = w;
            Length = l;
        }
    }

    public static class StreamExt
    {
        /// <summary>
        /// Returns true only when the first three bytes equal the 'ATM' marker.
        /// </summary>
        public static bool ContainsOptimizedMeta(this Stream stream)
        {
            if (stream == null) throw new ArgumentNullException("stream");
            if (!stream.CanRead) throw new ArgumentOutOfRangeException("CanRead", stream.CanRead, "stream must be readable");
            if (!stream.CanSeek) throw new ArgumentOutOfRangeException("CanSeek", stream.CanSeek, "stream must be seekable");
            try
            {
                byte[] seq = new byte[3];
                // Read may return fewer bytes than asked, so it loops until three arrive. It
                // returns false if the stream ends first.
                for (int done = 0; done < seq.Length; )
                {
                    int count = stream.Read(seq, done, seq.Length - done);
                    if (count <= 0)
                        return false;
                    done += count;
                }
                return OptimizedMetaFile.StartSeq.SequenceEqual(seq);
            }
            finally
            {
                // Rewinds to position 0 whatever the result, ignoring any error, so the stream can
                // be passed straight to OptimizedAudioMeta.
                try
                {
                    stream.Position = 0;
                }
                catch { }
            }

        }
    }
}
