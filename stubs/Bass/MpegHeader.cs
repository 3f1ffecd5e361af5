// Stand-in for BASS's decoder (Un4seen.Bass): reads the first MPEG audio frame header (after an
// ID3v2 tag) for the bitrate, sample rate and channel count a stream's length is worked out from.
namespace Un4seen.Bass
{
    internal static class MpegHeader
    {
        private static readonly int[] Mpeg1Layer3 = { 0, 32, 40, 48, 56, 64, 80, 96, 112, 128, 160, 192, 224, 256, 320 };
        private static readonly int[] Mpeg2Layer3 = { 0, 8, 16, 24, 32, 40, 48, 56, 64, 80, 96, 112, 128, 144, 160 };
        private static readonly int[] Rates = { 44100, 48000, 32000 };

        /// <param name="bitrate">bits per second</param>
        public static bool TryRead(byte[] data, int count, out long audioStart, out int bitrate, out int sampleRate, out int channels)
        {
            audioStart = 0;
            bitrate = sampleRate = channels = 0;
            int i = 0;
            if (count >= 10 && data[0] == 'I' && data[1] == 'D' && data[2] == '3')
            {
                i = 10 + ((data[6] & 0x7F) << 21 | (data[7] & 0x7F) << 14 | (data[8] & 0x7F) << 7 | (data[9] & 0x7F));
            }
            for (; i + 4 <= count; i++)
            {
                if (data[i] != 0xFF || (data[i + 1] & 0xE0) != 0xE0) continue;
                int version = (data[i + 1] >> 3) & 3;   // 3 = MPEG 1, 2 = MPEG 2, 0 = MPEG 2.5
                int layer = (data[i + 1] >> 1) & 3;     // 1 = layer III
                int rateIndex = data[i + 2] >> 4;
                int freqIndex = (data[i + 2] >> 2) & 3;
                if (version == 1 || layer != 1 || rateIndex == 0 || rateIndex == 15 || freqIndex == 3) continue;
                bitrate = (version == 3 ? Mpeg1Layer3 : Mpeg2Layer3)[rateIndex] * 1000;
                sampleRate = Rates[freqIndex] / (version == 3 ? 1 : version == 2 ? 2 : 4);
                channels = (data[i + 3] >> 6) == 3 ? 1 : 2;
                audioStart = i;
                return true;
            }
            return false;
        }
    }
}
