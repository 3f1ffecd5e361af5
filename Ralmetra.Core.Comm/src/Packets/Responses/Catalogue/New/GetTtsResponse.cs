/*
 * Response with the text-to-speech request status stored as a byte, set to InProgress by the
 * default constructor, and the audio id under a private store key. AudioId reads -1 until the key
 * has been written.
 */
using System;
using System.IO;

namespace Ralmetra.Core.Comm.Packets.Responses.Catalogue.New
{
	/// <summary>
	/// Asynchroniczna odpowiedź na żądanie wygenerowanie audio, którego status sprawdzamy pytaniem GetTTSStatus
	/// </summary>
	public class GetTtsResponse : ACatalogueNewResponse
	{
		private enum AudioData
		{
			AudioId = 9999,
		}

		public GetTtsResponse()
		{
			this.Type = CatalogueResponsesTypes.GET_TTS_RESPONSE;
			this.Status = GetTtsResultStatuses.InProgress;
		}

		public GetTtsResponse(BinaryReader input)
			: base(input)
		{
		}

		public GetTtsResultStatuses Status
		{
			get { return (GetTtsResultStatuses)this.GetByte(CatalogueData.TTS_REQUEST_STATUS); }
			set { this.PutByte(CatalogueData.TTS_REQUEST_STATUS, (byte)value); }
		}

		public long AudioId
		{
			get { return this.GetLong((ushort)AudioData.AudioId, -1); }
			set { this.PutLong((ushort)AudioData.AudioId, value); }
		}
	}
}
