/*
 * Enumerates device form factors, operating systems and push protocol levels, with explicit
 * numbers that fix their serialized values.
 */
namespace Ralmetra.Core.Comm.Push
{
    public enum DeviceKind
    {
        Phone = 0,
        Tablet = 1,
        EInk = 2,
        Pc = 3,
        HybridPhoneTablet = 4,
    }

    public enum DeviceOs
    {
        Android = 0,
        IOs = 1,
        Windows = 2,
        Galvorio = 3,
    }

    public enum PushProtocol
    {
        Initial = 0,
        PushToSync = 1,
        OpenInAppUrl = 2,
    }
}
