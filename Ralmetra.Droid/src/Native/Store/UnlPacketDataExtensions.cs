using System.Collections.Generic;
using System.Linq;
using Ralmetra.Core.Comm.Packets.Responses.Unlimited.Management;
using Ralmetra.Store;

namespace Ralmetra.Droid.Native.Store
{
    public static class UnlPacketDataExtensions
    {
        /// <summary>
        /// The package's description lines as the server sends them: one line per text row, its
        /// fragments joined; the line takes the style of its first fragment (Normal when it has none).
        /// </summary>
        public static IEnumerable<StorePackageRowInfo> StorePackageRowInfos(this UnlPacketData packetData) =>
            packetData.Rows.Select(row => new StorePackageRowInfo(
                string.Concat(row.TextFragments.Select(fragment => fragment.Text)),
                row.TextFragments
                    .Select(fragment => (StorePackageTextAttribute)fragment.Attribute)
                    .FirstOrDefault()));
    }
}
