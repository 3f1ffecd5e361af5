namespace Ralmetra.Tests.Parts.Books
{
    /// <summary>
    /// Writes an audiobook into a book service stand-in's books folder: audio/&lt;id&gt;/0.mp3, 1.mp3, …
    /// (silent MPEG-1 Layer III, 128 kbit/s, 44.1 kHz) and its audiobook.json.
    /// </summary>
    internal static class TestAudiobook
    {
        /// <summary>One frame of 417 bytes; at 128 kbit/s a second is 16000 bytes.</summary>
        private static readonly byte[] Frame = new byte[] { 0xFF, 0xFB, 0x90, 0x64 }.Concat(new byte[413]).ToArray();

        public static void Write(string books, long id, string json, params int[] chapterSeconds)
        {
            var folder = Directory.CreateDirectory(Path.Combine(books, "audio", id.ToString())).FullName;
            for (int i = 0; i < chapterSeconds.Length; i++)
            {
                File.WriteAllBytes(Path.Combine(folder, i + ".mp3"),
                    Enumerable.Repeat(Frame, (chapterSeconds[i] * 16000 + Frame.Length - 1) / Frame.Length).SelectMany(frame => frame).ToArray());
            }

            File.WriteAllText(Path.Combine(folder, "audiobook.json"), json);
        }
    }
}
