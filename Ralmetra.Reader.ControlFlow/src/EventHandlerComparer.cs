/*
 * Orders handlers so that those answering EventType.Any come after the rest, then by ascending
 * priority. For example, a specific handler at 500 sorts before an Any handler at 10.
 */
using System;
using System.Collections.Generic;

namespace Ralmetra.Reader.ControlFlow
{
    class EventHandlerComparer : IComparer<IEventHandler>
    {
        public int Compare(IEventHandler x, IEventHandler y)
        {
            if (x.handlesType(EventType.Any) && !y.handlesType(EventType.Any)) { return 1; }
            else if (!x.handlesType(EventType.Any) && y.handlesType(EventType.Any)) { return -1; }

            ushort xPriority = x.Priority;
            ushort yPriority = y.Priority;
            return xPriority.CompareTo(yPriority);
        }
    }
}
