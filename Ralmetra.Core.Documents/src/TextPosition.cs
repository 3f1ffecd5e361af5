/*
 * Wraps a file offset and converts a node's file position plus a character offset into such an
 * offset.
 */
using System.IO;
using System.Text;
using Majestic12;

namespace Ralmetra.Core.Documents
{
	public class TextPosition
	{
		public long Offset{ get; set;}

		public TextPosition(long offset)
		{
			this.Offset = offset;
		}

		/// <summary>
		/// Reads from filePos to the end, lets the HTML parser resolve charOffset in text with
		/// entities, and adds the encoded byte count up to the end of the chunk found. The buffer
		/// holds as many chars as the stream has bytes, enough for everything that can be read.
		/// </summary>
		public static TextPosition FromHtmlPos(StreamReader ts, long filePos, int charOffset)
		{
			char[] buffer = new char[ts.BaseStream.Length];
			ts.BaseStream.Seek (filePos, SeekOrigin.Begin);
			int length = ts.Read (buffer, 0, buffer.Length);
			var res = HTMLparser.ParseTextWithEntities (buffer, length, charOffset);

			return new TextPosition (filePos + ts.CurrentEncoding.GetByteCount (buffer, 0, res.iChunkOffset + res.iChunkLength));
		}

		/// <summary>
		/// Disposing the reader also closes stream.
		/// </summary>
		public static TextPosition FromHtmlPos(Stream stream, long filePos, int charOffset){
			using (var sr = new StreamReader (stream, Encoding.UTF8)) {
				return FromHtmlPos (sr, filePos, charOffset);
			}
		}
	}
}
