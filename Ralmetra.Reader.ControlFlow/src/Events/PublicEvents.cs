using System;
using Ralmetra.Core.Comm;
using Ralmetra.Core.Comm.Http;
using Ralmetra.Core.Utils.Concurrent;
using Ralmetra.Core.Utils.Diag;
using Ralmetra.Reader.ControlFlow.Events;
using Ralmetra.Reader.Db;
using Ralmetra.Reader.Db.Documents;
using Ralmetra.Reader.IO;
using Ralmetra.Reader.Native;

namespace Ralmetra.Reader.ControlFlow.Events
{
	/// <summary>
	/// Base of events published in public scope
	/// </summary>
	public abstract class AbstractPublicEvent<A> : AbstractBaseEvent<A> where A : EventArgs
	{
		/// <summary>
		/// Events of this base are matched only by handlers accepting Public scope.
		/// </summary>
		public override EventScope Scope
		{
			get { return EventScope.Public; }
		}
	}
}

namespace Ralmetra.Reader.ControlFlow.Events.Public
{
	/// <summary>
	/// Public event containing quit application request
	/// </summary>
	public class ApplicationQuitEvent : AbstractPublicEvent<EventArgs>
	{
		/// <summary>
		/// Required for binary reader. Won't be used.
		/// </summary>
		public ApplicationQuitEvent()
			: base()
		{ }

		/// <summary>
		/// Type is Any, so every type filter accepting Any receives the quit request.
		/// </summary>
		public ApplicationQuitEvent(IEventProvider sender)
			: base()
		{
			Sender = sender;
		}

		/// <summary>
		/// Any
		/// </summary>
		public override EventType Type
		{
			get { return EventType.Any; }
		}
	}

	/// <summary>
	/// Public event containing information about change in device language
	/// </summary>
	public class LanguageChangedEvent : AbstractPublicEvent<EventArgs>
	{

		/// <summary>
		/// Required for binary reader. Won't be used.
		/// </summary>
		public LanguageChangedEvent()
			: base()
		{ }

		/// <summary>
		/// Current language locale
		/// </summary>
		public string CurrentLanLocale
		{
			get;
			private set;
		}

		/// <summary>
		/// Previous language locale
		/// </summary>
		public string PreviousLanLocale
		{
			get;
			private set;
		}

		/// <summary>
		/// Constructor
		/// </summary>
		public LanguageChangedEvent(IEventProvider sender, string prevLan, string currLan)
			: this()
		{
			// The arguments go prevLan then currLan, the reverse of the property order.
			Sender = sender;
			CurrentLanLocale = currLan;
			PreviousLanLocale = prevLan;
		}

		/// <summary>
		/// Settings
		/// </summary>
		public override EventType Type
		{
			get { return EventType.Settings; }
		}

	}

	/// <summary>
	/// Public event showing wifi state change
	/// </summary>	
	public class WifiStateChangeEvent : AbstractPublicEvent<EventArgs>
	{
		/// <summary>
		/// Set once by the constructor; there is no parameterless constructor.
		/// </summary>
		public ChangeType Change { get; protected set; }

		public WifiStateChangeEvent(ChangeType type)
			: base()
		{
			Change = type;
		}

		public override EventType Type
		{
			get { return EventType.Network; }
		}

		/// <summary>
		/// Shutdown is raised by the provider for the native Started state, not for a stop.
		/// </summary>
		public enum ChangeType
		{
			Connected,
			Disconnected,
			Shutdown
		}
	}
}
