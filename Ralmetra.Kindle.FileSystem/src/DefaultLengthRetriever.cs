/*
 * Reads a MOBI stream and reports the uncompressed text length from its primary header, and from
 * its secondary header when one exists.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Ralmetra.Core.MobiSlim;
using Ralmetra.Kindle.Common.Sync;

namespace Ralmetra.Kindle.FileSystem
{
    public sealed class DefaultLengthRetriever : IMobiTextLengthRetriever
    {
        async Task<MobiTextLengthData> IMobiTextLengthRetriever.GetTextLengthAsync(Stream mobiStream)
        {
            if (mobiStream == null)
            {
                throw new ArgumentNullException(nameof(mobiStream));
            }

            var mobi = await SlimMobiFile.LoadAsync(mobiStream);

            // The second length is null when the loaded file has no secondary header.
            return new MobiTextLengthData(
                mobi.PrimaryHeader.UncompressedTextLength,
                mobi.SecondaryHeader?.UncompressedTextLength);
        }
    }
}
