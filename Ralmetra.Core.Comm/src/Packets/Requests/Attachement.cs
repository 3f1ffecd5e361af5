/*
 * Named binary attachment with a length-prefixed wire form: a 32-bit name length, the UTF-8 name,
 * a 32-bit data length, then the data. Length holds the byte size of that form, so a 3-byte name
 * with 10 data bytes gives 3 + 10 + 4 + 4 = 21.
 */
using System;
using System.IO;
using System.Text;

namespace Ralmetra.Core.Comm.Packets.Requests
{

	public class Attachement 
	{
		public readonly byte[] Data;
		public readonly string Name;
		private byte[] nameBytes;
		public readonly int Length;

		public Attachement(string name, string text)
		{
			Name = name;
			nameBytes = Encoding.UTF8.GetBytes(Name);
			Data = Encoding.UTF8.GetBytes(text);
			Length = nameBytes.Length + Data.Length + sizeof(Int32) + sizeof(Int32);
		}

		public Attachement(string name, byte[] data)
		{
			Name = name;		
			nameBytes = Encoding.UTF8.GetBytes(Name);
			Data = data;
			Length = nameBytes.Length +  data.Length + sizeof(Int32) + sizeof(Int32);
		}
		
		public Attachement(BinaryReader r)
		{
			var nameLen = r.ReadInt32 ();

			nameBytes = ReadBlock(r, nameLen);
				
			Name = Encoding.UTF8.GetString(nameBytes, 0, nameBytes.Length);
				
			int dSize = r.ReadInt32 ();
			Data = ReadBlock(r, dSize);
		}

		/// <summary>
		/// Reads exactly count bytes in chunks of at most 81920, so a huge length does not allocate
		/// its full size before data arrives; a negative count or a stream that ends early throws.
		/// </summary>
		private static byte[] ReadBlock(BinaryReader r, int count)
		{
			if (count < 0) throw new InvalidDataException("Invalid attachment block length " + count);
			using (var ms = new MemoryStream())
			{
				var buffer = new byte[Math.Min(count, 81920)];
				int remaining = count;
				while (remaining > 0)
				{
					int read = r.Read(buffer, 0, Math.Min(buffer.Length, remaining));
					if (read <= 0) throw new EndOfStreamException("Unexpected end of attachment data after " + (count - remaining) + " of " + count + " bytes");
					ms.Write(buffer, 0, read);
					remaining -= read;
				}
				return ms.ToArray();
			}
		}

		public void ToStream(BinaryWriter w)
		{
			w.Write(nameBytes.Length);
			w.Write(nameBytes, 0, nameBytes.Length);
			w.Write(Data.Length);
			w.Write(Data, 0, Data.Length);
		}
	}
}
