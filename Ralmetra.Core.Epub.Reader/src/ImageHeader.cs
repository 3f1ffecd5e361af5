using System;
using System.IO;

namespace Ralmetra.Core.Epub.Reader
{
    /// <summary>
    /// Reads an image's width and height from its header (PNG, JPEG, GIF, BMP) without decoding
    /// it. Throws on any other data, so the caller can fall back to a full decode.
    /// </summary>
    internal static class ImageHeader
    {
        public static void GetDimensions(byte[] data, out int width, out int height)
        {
            using (var reader = new BinaryReader(new MemoryStream(data)))
            {
                GetDimensions(reader, out width, out height);
            }
        }

        public static void GetDimensions(BinaryReader reader, out int width, out int height)
        {
            byte[] head = reader.ReadBytes(2);
            if (head.Length < 2) throw new InvalidDataException("no image header");
            if (head[0] == 0x89 && head[1] == 'P')
            {
                // signature (8) + IHDR length and type (8), then big-endian width and height
                reader.ReadBytes(14);
                width = ReadBigEndian(reader, 4);
                height = ReadBigEndian(reader, 4);
                return;
            }
            if (head[0] == 'G' && head[1] == 'I')
            {
                reader.ReadBytes(4);
                width = reader.ReadUInt16();
                height = reader.ReadUInt16();
                return;
            }
            if (head[0] == 'B' && head[1] == 'M')
            {
                reader.ReadBytes(16);
                width = reader.ReadInt32();
                height = Math.Abs(reader.ReadInt32());
                return;
            }
            if (head[0] == 0xFF && head[1] == 0xD8)
            {
                while (true)
                {
                    byte marker;
                    while ((marker = reader.ReadByte()) != 0xFF) { }
                    while ((marker = reader.ReadByte()) == 0xFF) { }
                    int length = ReadBigEndian(reader, 2);
                    // SOF0..SOF15 except DHT (C4), JPG (C8) and DAC (CC) carry the frame size
                    if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                    {
                        reader.ReadByte();
                        height = ReadBigEndian(reader, 2);
                        width = ReadBigEndian(reader, 2);
                        return;
                    }
                    reader.ReadBytes(length - 2);
                }
            }
            throw new InvalidDataException("unknown image format");
        }

        private static int ReadBigEndian(BinaryReader reader, int bytes)
        {
            int value = 0;
            for (int i = 0; i < bytes; i++) value = (value << 8) | reader.ReadByte();
            return value;
        }
    }
}
