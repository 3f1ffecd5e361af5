/*
 * Numeric values rise from Low at 1 to Immediate at 100; no member has value zero.
 */
namespace Ralmetra.Mobile.AudioPlayer.Download
{
    public enum AudioDownloadPriority
    {
        Low = 1,
        Normal = 5,
        High = 10,
        Immediate = 100
    }
}
