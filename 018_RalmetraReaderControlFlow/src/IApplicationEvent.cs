using System;

namespace Ralmetra.Reader.ControlFlow
{
    /// <summary>
    /// Dispatch key is type and scope; the chain name filters handlers after they are selected.
    /// </summary>
    public interface IApplicationEvent
    {
        EventType Type { get; }
        EventScope Scope { get; }
        string ChainName { get; }
        EventArgs Argument { get; }
        IEventProvider Sender { get; }
    }

    public interface IApplicationEvent<A> : IApplicationEvent
        where A : EventArgs
    {
        new A Argument { get; }
    }
}
