/*
 * Marker pushed by stopEventLoop. The loop ends on it before dispatch, so its throwing Type, Scope
 * and ChainName are never read there.
 */
using System;

namespace Ralmetra.Reader.ControlFlow
{
    class StopEventLoopEvent : AbstractBaseEvent<EventArgs>
    {
        public override EventType Type { get { throw new NotImplementedException(); } }
        public override EventScope Scope { get { throw new NotImplementedException(); } }
        public override string ChainName { get { throw new NotImplementedException(); } }
    }
}
