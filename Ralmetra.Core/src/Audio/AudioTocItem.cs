/*
 * Serializable table-of-contents entry for one audio file, stored under short JSON names; Mp3Index
 * is not stored and is assigned by the owner after loading.
 */
namespace Ralmetra.Core.Audio
{
	using System;
	using System.Runtime.Serialization;

	[DataContract]
	public class AudioTocItem
	{
		internal AudioTocItem()
		{
		}

		[IgnoreDataMember]
		public int Mp3Index { get; set; }

		[DataMember(Name = "d")]
		public TimeSpan Duration { get; set; }

		[DataMember(Name = "t")]
		public string Title { get; set; }

		[DataMember(Name = "s")]
		public long Size { get; set; }

		[DataMember(Name = "dir")]
		public string ParentDirName { get; set; }
	}
}
