/*
 * Binds a Java listener interface with two no-argument void methods, Listening and UnListening.
 * Nothing in the interface itself enforces calling them in pairs or in order.
 */
using Android.Runtime;

namespace Galvorio.Torrelio.Analytics.Framework.Listener
{
	[Register("com/galvorio/torrelio/analytics/framework/listener/IEventListener", "", "Galvorio.Torrelio.Analytics.Framework.Listener.IEventListenerInvoker")]
	public interface IEventListener : IJavaObject
	{
		/// <summary>
		/// The signature ()V means no arguments and no return value, as for UnListening.
		/// </summary>
		[Register("listening", "()V", "GetListeningHandler:Galvorio.Torrelio.Analytics.Framework.Listener.IEventListenerInvoker, Galvorio.Torrelio.HianalyticsFramework")]
		void Listening();

		[Register("unListening", "()V", "GetUnListeningHandler:Galvorio.Torrelio.Analytics.Framework.Listener.IEventListenerInvoker, Galvorio.Torrelio.HianalyticsFramework")]
		void UnListening();
	}
}
