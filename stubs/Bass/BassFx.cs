// Stand-in for BASS_FX (Un4seen.Bass.AddOn.Fx): the tempo stream over a decoding stream.
namespace Un4seen.Bass.AddOn.Fx
{
    public static class BassFx
    {
        /// <summary>A playable stream over a decoding one; its BASS_ATTRIB_TEMPO is a percent change of speed.</summary>
        public static int BASS_FX_TempoCreate(int channel, BASSFlag flags)
        {
            return Bass.CreateTempo(channel, flags);
        }
    }
}
