/*
 * Bug report kinds, implicitly numbered 0 to 3 in declaration order.
 */
namespace Ralmetra.Core.Comm.Packets.Requests
{
    public enum BugType
    {
        Crash,
        BookError,
        WP7ErrorReport,
        AndroidErrorReport
    }
}
