namespace Ralmetra.Core.Audio
{
	using System;

	/// <summary>
	/// Index of an audio file plus a whole-second offset within it.
	/// </summary>
	public sealed class AudioPosition
	{
		/// <summary>
		/// Gets the index of the mp3 file.
		/// </summary>
		/// <value>The index of the mp3.</value>
		public int Mp3FileIndex { get; private set; }

		/// <summary>
		/// Gets the offset in seconds from file start.
		/// </summary>
		/// <value>The seconds offset.</value>
		public int SecondsOffset { get; private set; }

		public AudioFileMeta Mp3File { get; private set; }

		public AudioPosition(int index, int seconds, AudioFileMeta mp3)
		{
			if (index < 0)
				throw new ArgumentOutOfRangeException("index", string.Format("must not be negative index = {0}", index));

			if (seconds < 0)
				throw new ArgumentOutOfRangeException("seconds", string.Format("must not be negative seconds = {0}", seconds));

			if (mp3 == null)
				throw new ArgumentNullException("mp3");

			Mp3FileIndex = index;
			SecondsOffset = seconds;
			Mp3File = mp3;
		}

		/// <summary>
		/// Leaves Mp3File null; only the index and offset are set.
		/// </summary>
		public AudioPosition(int index, int seconds)
		{
			if (index < 0)
				throw new ArgumentOutOfRangeException("index", string.Format("must not be negative index = {0}", index));

			if (seconds < 0)
				throw new ArgumentOutOfRangeException("seconds", string.Format("must not be negative seconds = {0}", seconds));

			Mp3FileIndex = index;
			SecondsOffset = seconds;
		}

		public override string ToString()
		{
			return string.Format("mp3={0} off={1}", Mp3FileIndex, TimeSpan.FromSeconds(SecondsOffset).ToString("g"));
		}
	}
}
