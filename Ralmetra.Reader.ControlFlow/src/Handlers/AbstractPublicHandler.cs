/*
 * Non-generic IEventHandler base for public handlers that fixes priority at 100, the Public scope
 * and the null-or-empty chain name. Subclasses choose the event types they handle and implement
 * handle directly on IApplicationEvent.
 */
using System;
using Ralmetra.Reader.ControlFlow.Events;
using Ralmetra.Reader.ControlFlow.Events.Public;


namespace Ralmetra.Reader.ControlFlow.Handlers
{
	abstract class AbstractPublicHandler : IEventHandler
	{
      
        #region IEventHandler Members


		public ushort Priority
		{
			get { return 100; }
		}

		public bool handlesScope(EventScope scope)
		{
			return scope.Equals(EventScope.Public);
		}

		public bool handlesChain(string chainName)
		{
			return String.IsNullOrEmpty(chainName);
		}

		public abstract bool handlesType(EventType type);

		public abstract AEventResult handle(IApplicationEvent ev, ApplicationState state);


		#endregion
	}
}
