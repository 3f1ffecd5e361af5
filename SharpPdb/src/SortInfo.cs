/*
 * Both methods have empty bodies, so a sort info block moves no bytes.
 */
using System.IO;

namespace SharpPdb
{
    public class SortInfo
    {
        internal void Serialize(BinaryWriter bw)
        {
        }

        internal void Unserialize(BinaryReader br)
        {
        }
    }
}
