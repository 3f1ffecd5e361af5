using System.IO;
using Ralmetra.Core.Comm.Drm;
using Ralmetra.Core.Comm.Http;
using Ralmetra.Core.Comm.Packets.Responses;

namespace Ralmetra.Core.Comm.Client
{
	/// <summary>
	/// This class holds information neccessary for Client to receive information on uploaded file.
	/// </summary>
	public class DataStreamInfo
	{
		/// <summary>
		/// Compression mode byte, passed through to callers as received.
		/// </summary>
		private byte comp;

		private Stream input;

		/// <summary>
		/// Declared data length; it can differ from the stream's own length, so readers should rely
		/// on this value.
		/// </summary>
		private uint streamLen;

		/// <summary>
		/// Gets the type of the compression.
		/// </summary>
		/// <value>The type of the compression.</value>
		public byte CompressionMode
		{
			get
			{
				return comp;
			}
		}

		/// <summary>
		/// Gets the data stream.
		/// </summary>
		/// <value>The data stream.</value>
		public Stream DataStream
		{
			get
			{
				return input;
			}
		}

		/// <summary>
		/// Gets the length of the stream.
		/// </summary>
		/// <value>The length of the stream.</value>
		public uint StreamLength
		{
			get
			{
				return streamLen;
			}
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Ralmetra.Core.Comm.Client.DataStreamInfo"/> class.
		/// </summary>
		/// <param name="compressionMode">Compression mode for the file.</param>
		/// <param name="input">Binary input stream.</param>
		/// <param name="len">Data length in input stream.</param>
		public DataStreamInfo(byte compressionMode, Stream input, uint len)
		{
			// Only references are stored. The caller keeps ownership of the stream, and this class
			// never reads, closes or checks it.
			comp = compressionMode;
			this.input = input;
			streamLen = len;
		}
	}
}
