/*
 * A base for broadcast receivers that forward work to an owning Android service held in a
 * property.
 */
using System;
using Android.Content;
using Android.App;
using Android.Runtime;

namespace Ralmetra
{
	public abstract class ServiceBroadcastReceiver<TService> : BroadcastReceiver where TService : Service
	{
		protected TService Service { get; set; }

		/// <summary>
		/// Used when the Java runtime creates the receiver; Service stays null, so TryExecute
		/// returns false.
		/// </summary>
		public ServiceBroadcastReceiver(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
		{
		}

		public ServiceBroadcastReceiver(TService service)
		{
			Service = service;
		}

		/// <summary>
		/// Runs action only when a service is attached and reports whether it ran.
		/// </summary>
		protected bool TryExecute(Action<TService> action)
		{
			if (Service != null)
			{
				action(Service);
				return true;
			}
			return false;
		}
	}
}
