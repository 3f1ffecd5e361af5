/*
 * Compression modes numbered from 1, so the zero default matches neither.
 */
namespace Ralmetra.Core.Comm.Enums
{
    public enum Compression
    {
        NO_COMPRESSION = 1,
        ZIP = 2
    }
}
