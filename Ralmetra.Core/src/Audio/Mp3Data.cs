/*
 * Mutable description of one mp3 before it is registered. The setters reject a negative duration,
 * an empty title and a size that is not positive, but unset fields stay at zero or null, which
 * AudioMeta.AddAudioFileSync checks for. FileIndex is fixed at construction and must not be
 * negative.
 */
namespace Ralmetra.Core.Audio
{
	using System;

	public sealed class Mp3Data
	{
		TimeSpan duration;
		string title;
		long size;

		public int FileIndex { get; }

		public TimeSpan Duration
		{
			get { return duration; }
			set
			{
				if (value < TimeSpan.Zero)
					throw new ArgumentOutOfRangeException("value", string.Format("must not be negative value = {0}", value));

				duration = value;
			}
		}

		public string Title 
		{
			get { return title; }
			set
			{
				if (string.IsNullOrEmpty(value))
					throw new ArgumentNullException("value");

				title = value; 
			}
		}

		public long Size 
		{
			get { return size; }
			set 
			{
				if (value <= 0)
					throw new ArgumentOutOfRangeException("value", string.Format("must be positive value = {0}", value));

				size = value;
			}
		}

		public string DirectoryName { get; set; }

		public Mp3Data(int fileIndex)
		{
			if (fileIndex < 0)
				throw new ArgumentOutOfRangeException("fileIndex", fileIndex, "index cannot be negative");

			FileIndex = fileIndex;
		}
	}
}
