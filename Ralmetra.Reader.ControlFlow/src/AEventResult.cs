/*
 * Base for the result a handler returns: a settable status, an exception, and a list of follow-up
 * events, created on first use, that the event loop runs after the handler. ChainedEvents returns
 * a copy of that list, or null if none were chained.
 */
using System;
using System.Collections.Generic;

namespace Ralmetra.Reader.ControlFlow
{
    public abstract class AEventResult
    {
        protected List<IApplicationEvent> chain;
        public EventResultStatus Status { get; set; }
        public Exception Exception { get; protected set; }
        public IApplicationEvent[] ChainedEvents
        {
            get
            {
                return chain == null ? null : chain.ToArray();
            }
        }
        public void ChainEvent(IApplicationEvent ev) { if (this.chain == null) chain = new List<IApplicationEvent>(); chain.Add(ev); }
    }
}
