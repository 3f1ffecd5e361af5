/*
 * Reads and writes a binary layout for AudioMeta. It starts with a fixed signature, the header
 * length, the audio file count and a table of absolute record offsets. The summary fields follow
 * in a fixed order, then one JSON record per audio file. Save writes the table as zeros first and
 * patches each slot once that file's record position is known. Readers parse the header in the
 * constructor, seek past the table for the summary fields, and read single file records by offset;
 * a lock serializes use of the shared reader position.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Linq;
using System.Runtime.ExceptionServices;
using Ralmetra.Core.Epub;
using Newtonsoft.Json;

namespace Ralmetra.Core.Audio
{
	internal class OptimizedMetaFile :IDisposable
	{
		/// <summary>
		/// Signature that Save writes first and that ParseFile and StreamExt.ContainsOptimizedMeta
		/// compare against.
		/// </summary>
		internal static readonly byte[] StartSeq = new byte[] { 0x41, 0x54, 0x4d };
		readonly BinaryReader reader;
		readonly object _readLock = new object();

		internal OptimizedMetaFile(Stream stream)
		{
			if (stream == null)
				throw new ArgumentNullException("stream");

			// Parsing starts at the stream's current position, while the stored offsets are
			// absolute.
			reader = new BinaryReader(stream, Encoding.UTF8);
			ParseFile();
		}

		void ParseFile()
		{
			var header = reader.ReadBytes(StartSeq.Length);

			if (!header.SequenceEqual(StartSeq))
				throw new InvalidOperationException("file header does not match expected 'ATS'");

			// Save stores (count + 2) * 4 here: the byte size of this field, the count and the
			// offset table.
			HeaderLen = reader.ReadInt32();
			AudioFileCount = reader.ReadInt32();

			AudioFileMetaOffsets = new int[AudioFileCount];

			for (int i = 0; i < AudioFileCount; i++)
			{
				AudioFileMetaOffsets[i] = reader.ReadInt32();
			}
		}

		internal void FillBasicData(OptimizedAudioMeta meta)
		{
			lock (_readLock)
			{
				if (reader.BaseStream.Position != DataStartPosition)
					reader.BaseStream.Position = DataStartPosition;

				// Summary fields must be read in exactly the order Save writes them.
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
		/// With 2 audio files HeaderLen is 16, so data starts at byte 19: 3 signature bytes, two
		/// ints and two offsets.
		/// </summary>
		int DataStartPosition { get { return HeaderLen + StartSeq.Length; } }

		public AudioFileMeta ReadMeta(int idx)
		{
			AudioFileMeta result = null;

			lock (_readLock)
			{
				// An idx outside the table throws IndexOutOfRangeException here.
				var offset = AudioFileMetaOffsets[idx];

				if (reader.BaseStream.Position != offset)
					reader.BaseStream.Position = offset;

				result = Deserialize<AudioFileMeta>(reader);
			}

			return result;
		}

		internal static void Save(AudioMeta meta, Stream output)
		{
			// The writer is never disposed, so output stays open. Slot positions and record
			// offsets are absolute, so output is expected to start empty at position 0.
			var writer = new BinaryWriter(output, Encoding.UTF8);

			writer.Write(StartSeq);
			writer.Write((meta.AudioFileCount + 2) * sizeof(int)); //(audiofilecount + (dataOffset + fileCount))
			writer.Write(meta.AudioFileCount);

			for (int i = 0; i < meta.AudioFileCount; i++)
			{
				// Placeholder offsets, patched in the loop below.
				writer.Write(0);
			}

			Serialize(meta.Duration, writer);
			Serialize(meta.IsSynthethised, writer);
			Serialize(meta.Lector, writer);
			Serialize(meta.TotalAudioSize, writer);
			Serialize(meta.Toc, writer);
			Serialize(meta.audioFilesPosition, writer);
			Serialize(meta.audioFilesTime, writer);
			Serialize(meta.epubMeta, writer);
			Serialize(meta.lastPosition, writer);

			for (int i = 0; i < meta.fileMeta.Count; i++)
			{
				var fileMeta = meta.fileMeta[i];
				// Slot i sits after the signature, the header length and the count.
				var offset = StartSeq.Length + 8 + i * sizeof(int);

				output.Position = offset;
				// The current stream end is where this file's record is about to be written.
				writer.Write((int)output.Length);
				output.Seek(0, SeekOrigin.End);

				Serialize(fileMeta, writer);
			}
		}

		static void Serialize<T>(T item, BinaryWriter writer)
		{
			// bool, int, long and string are written as raw BinaryWriter values, with strings
			// length-prefixed. Any other type, TimeSpan included, becomes a JSON string written
			// the same way. A null string makes BinaryWriter.Write throw.
			if (typeof(T) == typeof(bool))
			{
				writer.Write((bool)(object)item);
				return;
			}

			if (typeof(T) == typeof(int))
			{
				writer.Write((int)(object)item);
				return;
			}

			if (typeof(T) == typeof(long))
			{
				writer.Write((long)(object)item);
				return;
			}

			if (typeof(T) == typeof(string))
			{
				writer.Write((string)(object)item);
				return;
			}

			var json = JsonConvert.SerializeObject(item, Formatting.None, AudioMeta.SerializerOpts);

			writer.Write(json);
		}

		static T Deserialize<T>(BinaryReader reader)
		{
			// Mirrors Serialize: T must match the type used when writing, or the bytes are
			// misread.
			if (typeof(T) == typeof(bool))
			{
				return (T)(object)reader.ReadBoolean();
			}

			if (typeof(T) == typeof(int))
			{
				return (T)(object)reader.ReadInt32();
			}

			if (typeof(T) == typeof(long))
			{
				return (T)(object)reader.ReadInt64();
			}

			if (typeof(T) == typeof(string))
			{
				return (T)(object)reader.ReadString();
			}

			return JsonConvert.DeserializeObject<T>(reader.ReadString(), AudioMeta.SerializerOpts);
		}
	}
}
