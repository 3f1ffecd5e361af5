/*
 * Decodes a packed long as an EPUB position and builds an AudioPosition from its chapter index,
 * narrowed to int, and its offset.
 */
using Ralmetra.Core.Audio;
using Ralmetra.Core.Epub;

namespace Ralmetra.Mobile.Domain.Audio
{
    public static class AudioPositionFactory
    {
        public static AudioPosition FromEncodedPosition(long position)
        {
            var epubPosition = EpubPosition.decodePosition(position);
            return new AudioPosition((int)epubPosition.chapterIndex, epubPosition.position);
        }
    }
}
