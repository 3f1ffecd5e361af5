/*
 * Base for internal handlers that fixes priority at 100 and accepts only the Internal scope and
 * the default chain, meaning a null or empty chain name.
 */
using System;
using Ralmetra.Reader.ControlFlow.Events;

namespace Ralmetra.Reader.ControlFlow.Handlers
{
	abstract class AbstractInternalHandler<E, R> : AGenericEventHandler<E, R>
		where E : IApplicationEvent
		where R : AEventResult
	{
		public override ushort Priority
		{
			get { return 100; }
		}

		public override bool handlesScope(EventScope scope)
		{
			return scope.Equals(EventScope.Internal);
		}

		public override bool handlesChain(string chainName)
		{
			return String.IsNullOrEmpty(chainName);
		}
	}
}
