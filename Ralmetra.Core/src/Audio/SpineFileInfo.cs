/*
 * Word count and length of one spine HTML file. The constructor requires a positive length and a
 * word count from zero up to that length. AudioMeta uses the last file's Length as the book's end
 * position.
 */
namespace Ralmetra.Core.Audio
{
	using System;
	using System.Runtime.Serialization;

	[DataContract]
	public sealed class SpineFileInfo
	{
		/// <summary>
		/// Gets the number of plain words in html file.
		/// </summary>
		/// <value>The word count.</value>
		[DataMember(Name = "w")]
		public int WordCount { get; private set; }

		[DataMember(Name = "l")]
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
}
