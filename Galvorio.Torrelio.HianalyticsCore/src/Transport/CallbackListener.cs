/*
 * Turns calls on the Java listener interface into .NET events. The implementor is a Java peer
 * whose OnFailure and OnSuccess each read their handler field and, if it is set, call it. Each
 * call passes the sender given at construction and the argument wrapped in FailureEventArgs or
 * SuccessEventArgs.
 */
using Android.Runtime;
using Galvorio.Torrelio.Analytics.Core.Transport.Net;
using System;

namespace Galvorio.Torrelio.Analytics.Core.Transport
{
	[global::Android.Runtime.Register ("mono/com/galvorio/torrelio/analytics/core/transport/CallbackListenerImplementor")]
	internal sealed class ICallbackListenerImplementor : global::Java.Lang.Object, ICallbackListener
	{

		public EventHandler<FailureEventArgs> OnFailureHandler;
		public EventHandler<SuccessEventArgs> OnSuccessHandler;

		/// <summary>
		/// True when neither handler is attached, meaning the implementor would forward nothing.
		/// </summary>
		internal static bool __IsEmpty (ICallbackListenerImplementor value)
		{
			return value.OnFailureHandler == null && value.OnSuccessHandler == null;
		}

		object sender;

		/// <summary>
		/// The Java instance is built in two steps. The base call starts it with the no-argument
		/// "()V" constructor and takes ownership of the returned local reference, then
		/// FinishCreateInstance runs that constructor on the handle.
		/// </summary>
		public ICallbackListenerImplementor (object sender) : base (
			global::Android.Runtime.JNIEnv.StartCreateInstance ("mono/com/galvorio/torrelio/analytics/core/transport/CallbackListenerImplementor", "()V"),
			JniHandleOwnership.TransferLocalRef)
		{
			global::Android.Runtime.JNIEnv.FinishCreateInstance (((global::Java.Lang.Object) this).Handle, "()V");
			this.sender = sender;
		}

		#pragma warning disable 0169
		public void OnFailure (int p0)
		{
			// Copying the field first means the null check and the call use the same delegate even
			// if the field is reassigned in between.
			var __h = OnFailureHandler;
			if (__h != null)
				__h (this.sender, new FailureEventArgs (p0));
		}
		#pragma warning restore 0169

		#pragma warning disable 0169
		public void OnSuccess (global::Galvorio.Torrelio.Analytics.Core.Transport.Net.Response p0)
		{
			var __h = OnSuccessHandler;
			if (__h != null)
				__h (this.sender, new SuccessEventArgs (p0));
		}
		#pragma warning restore 0169
	}

	public class FailureEventArgs : global::System.EventArgs
	{
		public FailureEventArgs (int p0) { this.p0 = p0; }
		int p0;

		public int P0 {
			get { return this.p0; }
		}
	}

	public class SuccessEventArgs : global::System.EventArgs
	{
		public SuccessEventArgs (global::Galvorio.Torrelio.Analytics.Core.Transport.Net.Response p0) { this.p0 = p0; }
		global::Galvorio.Torrelio.Analytics.Core.Transport.Net.Response p0;

		public global::Galvorio.Torrelio.Analytics.Core.Transport.Net.Response P0 {
			get { return this.p0; }
		}
	}
}
