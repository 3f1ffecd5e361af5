/*
 * Per-mp3 table-of-contents data. Mp3Index is not serialized; AudioMeta reassigns it from list
 * order after loading.
 */
using System;
using System.Runtime.Serialization;

namespace Ralmetra.Core.Audio {
	[DataContract]
	public class AudioTocItem {
		internal AudioTocItem() { }

		[IgnoreDataMember] public int Mp3Index { get; set; }

		[DataMember(Name="d")] public TimeSpan Duration { get; set; }

		[DataMember(Name="t")] public string Title { get; set; }

		[DataMember(Name="s")] public long Size { get; set; }

		[DataMember(Name="dir")] public string ParentDirName { get; set; }
	}
}
