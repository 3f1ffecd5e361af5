/*
 * Picks the handlers for one event from the type-and-scope table. It takes the list under the
 * event's key, filters it by chain name and minimum priority, then sorts it with the lowest
 * priority first.
 */
using System;
using System.Collections.Generic;
using Ralmetra.Core.Utils.Diag;

namespace Ralmetra.Reader.ControlFlow
{
    class EventHandlerSelector
    {
        internal List<IEventHandler> select(Dictionary<EventTypeDescriptor, List<IEventHandler>> handlers, IApplicationEvent ev, int minPriority)
        {
            EventTypeDescriptor evTypeDescr = new EventTypeDescriptor();
            evTypeDescr.Scope = ev.Scope;
            evTypeDescr.Type = ev.Type;

            List<IEventHandler> selected = new List<IEventHandler>();
            // Handlers for Any are stored under every type's key, so one lookup finds them too.
            if (handlers.ContainsKey(evTypeDescr)) selected.AddRange(handlers[evTypeDescr]);
            else Log.Verbose(this, "no event handlers found for event type {0}, scope {1}", ev.Type, ev.Scope);
            
            // FindAll yields a new list, so the caller can iterate it after the table lock is
            // released. With minPriority 1000, handlers at priorities 10, 1000 and 2000 leave 1000
            // and 2000.
            selected = selected.FindAll(delegate(IEventHandler eventHandler) 
            {
                return eventHandler.handlesChain(ev.ChainName) && !(eventHandler.Priority < minPriority);
            } );
            selected.Sort(
                (a, b) => 
                {
                    if (a.Priority < b.Priority) return -1;
                    else if (a.Priority > b.Priority) return 1;
                    else return 0;
                }
            );
            return selected;
        }
    }
}
