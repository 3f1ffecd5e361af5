/*
 * Two parallel base classes for application events, the second adding a result typed as R. Each
 * keeps a per-event trace of handler outcomes and exposes its argument to the non-generic
 * interface as plain EventArgs. Type and Scope are left to subclasses, and ChainName is null
 * unless overridden.
 */
using System;

namespace Ralmetra.Reader.ControlFlow
{
    public abstract class AbstractBaseEvent<A> : IApplicationEvent<A>
        where A : EventArgs
    {
        /// <summary>
        /// Holds one line per Trace call, in call order; StackTrace renders them.
        /// </summary>
        protected System.Collections.Generic.List<string> stack = new System.Collections.Generic.List<string>();

        public abstract EventType Type { get; }
        public abstract EventScope Scope { get; }

        public AbstractBaseEvent() { }

        /// <summary>
        /// Each entry gets two leading tabs and a trailing newline, so an empty trace yields an
        /// empty string.
        /// </summary>
        public string StackTrace
        {
            get
            {
                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                stack.ForEach(s => sb.Append("\t\t").AppendLine(s));
                return sb.ToString();
            }
        }

        /// <summary>
        /// Records "HandlerClass:result", so a handler of class DocumentOpenHandler with no result
        /// gives "DocumentOpenHandler:null". A null handler is written as "__".
        /// </summary>
        public void Trace(IEventHandler handler, AEventResult result)
        {
            stack.Add((handler == null ? "__" : handler.GetType().Name) + ":" + (result != null ? result.ToString() : "null"));
        }

        /// <summary>
        /// The double colon marks a free-text message, unlike the single colon of result entries.
        /// </summary>
        public void Trace(IEventHandler handler, string msg)
        {
            stack.Add((handler == null ? "__" : handler.GetType().Name) + "::" + msg);
        }

        public IEventProvider Sender { get; protected set; }
        public virtual string ChainName { get { return null; } }

        EventArgs IApplicationEvent.Argument { get { return Argument; } }
        public A Argument { get; protected set; }
        public AEventResult Result { get; set; }
    }

    public abstract class AbstractBaseEvent<A, R> : IApplicationEvent<A, R>
        where A : EventArgs
        where R : AEventResult
    {
        protected System.Collections.Generic.List<string> stack = new System.Collections.Generic.List<string>();

        public abstract EventType Type { get; }
        public abstract EventScope Scope { get; }

        public AbstractBaseEvent() { }

        public string StackTrace
        {
            get
            {
                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                stack.ForEach(s => sb.Append("\t\t").AppendLine(s));
                return sb.ToString();
            }
        }

        public void Trace(IEventHandler handler, AEventResult result)
        {
            stack.Add((handler == null ? "__" : handler.GetType().Name) + ":" + (result != null ? result.ToString() : "null"));
        }

        public void Trace(IEventHandler handler, string msg)
        {
            stack.Add((handler == null ? "__" : handler.GetType().Name) + "::" + msg);
        }

        public IEventProvider Sender { get; protected set; }
        public virtual string ChainName { get { return null; } }

        EventArgs IApplicationEvent.Argument { get { return Argument; } }
        public A Argument { get; protected set; }
        /// <summary>
        /// The setter casts with as, so through the non-generic interface a result that is not an R
        /// is stored as null.
        /// </summary>
        AEventResult IApplicationEventWithResult.Result { get { return Result; } set { Result = value as R; } }
        public R Result { get; set; }
    }
}
