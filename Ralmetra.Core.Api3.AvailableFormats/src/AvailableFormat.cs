/*
 * Lists which format a book offers in a sale channel; None is zero.
 */
namespace Ralmetra.Core.Api3.AvailableFormats
{
    public enum AvailableFormat
    {
        None = 0,
        Ebook,
        Audio,
        Tts
    }
}
