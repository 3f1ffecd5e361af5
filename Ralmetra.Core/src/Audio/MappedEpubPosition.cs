/*
 * Immutable link between an EPUB position and an audio time in whole seconds, together with the
 * word index at that place and optional text. AudioMeta.AddAudioFileSync takes sequences of these,
 * rejects duplicate times or positions, and sorts them per file.
 */
namespace Ralmetra.Core.Audio
{
	using System;
	using Ralmetra.Core.Epub;
	using Newtonsoft.Json;
	using Newtonsoft.Json.Converters;
	using Newtonsoft.Json.Serialization;
	using System.Runtime.Serialization;

    [DataContract]
	public sealed class MappedEpubPosition
	{
		/// <summary>
		/// Gets an EPUB position.
		/// </summary>
		/// <value>The position.</value>
		[DataMember(Name = "p")]
		public EpubPosition Position { get; private set; }

		/// <summary>
		/// Gets audio time in seconds
		/// </summary>
		/// <value>The time offset in seconds.</value>
		[DataMember(Name = "t")]
		public int Time { get; private set; }

		/// <summary>
		/// Word index used by MappedTextRegion to count the words it spans.
		/// </summary>
		[DataMember(Name = "w")]
		public int WordIndex { get; private set; }

		[DataMember(Name = "txt")]
		public string Text { get; private set; }

		/// <summary>
		/// Parameter names match the DataMember names, which lets Newtonsoft.Json bind JSON values
		/// to this constructor since there is no parameterless one, so these checks also run on
		/// loaded data. txt may be null.
		/// </summary>
		public MappedEpubPosition(EpubPosition p, int t, int w, string txt = null)
		{
			if (p == null)
				throw new ArgumentNullException("p");

			if (t < 0)
				throw new ArgumentOutOfRangeException("t", string.Format("must not be negative t = {0}", t));

			if (w < 0)
				throw new ArgumentOutOfRangeException("w", string.Format("must not be negative w = {0}", w));

			if (p.chapterIndex < 0)
				throw new ArgumentOutOfRangeException("chapterIndex", string.Format("must not be negative = p.chapterIndex = {0}", p.chapterIndex));

			if (p.position < 0)
				throw new ArgumentOutOfRangeException("position", string.Format("must not be negative p.position = {0}", p.position));
            
			Position = p;
            Time = t;
			Text = txt;
			WordIndex = w;
		}

		public override string ToString()
		{
			// Renders as [spine:2 off:140 word:17] => 63 ('text').
			return string.Format("[spine:{0} off:{1} word:{2}] => {3} ('{4}')", Position.chapterIndex, Position.position, WordIndex, Time, Text);
		}
	}
}
