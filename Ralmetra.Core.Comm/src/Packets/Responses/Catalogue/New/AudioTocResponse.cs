/*
 * Response holding the download URL and size of an audio table of contents under two private store
 * keys; DownloadSize reads -1 when its key is absent.
 */
using System.IO;

namespace Ralmetra.Core.Comm.Packets.Responses.Catalogue.New
{
	public sealed class AudioTocResponse : ACatalogueNewResponse
	{
		private enum TocData
		{
			Url  = 9999,
			Size = 10000,
		}

		public AudioTocResponse()
		{
			this.Type = CatalogueResponsesTypes.GET_AUDIO_TOC_RESPONSE;
		}

		public AudioTocResponse(BinaryReader input) : base(input)
		{
		}

		public string DownloadUrl
		{
			get { return this.GetString( (ushort)TocData.Url ); }
			set { this.PutString( (ushort)TocData.Url, value ); }
		}

		public long DownloadSize
		{
			get { return this.GetLong( (ushort)TocData.Size, -1 ); }
			set { this.PutLong( (ushort)TocData.Size, value ); }
		}
	}
}
