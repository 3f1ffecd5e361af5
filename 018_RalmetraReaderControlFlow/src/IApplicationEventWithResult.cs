using System;

namespace Ralmetra.Reader.ControlFlow
{
    /// <summary>
    /// Event that carries a result back to its sender.
    /// </summary>
    public interface IApplicationEventWithResult : IApplicationEvent
    {
        AEventResult Result { get; set; }
    }
    public interface IApplicationEvent<A, R> : IApplicationEventWithResult, IApplicationEvent<A>
        where A : EventArgs
        where R : AEventResult
    {
        /// <summary>
        /// Typed view of the same result as the base property.
        /// </summary>
        new R Result { get; set; }
    }
}
