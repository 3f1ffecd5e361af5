/*
 * Exposes a read-only view of an unlimited-state response to event handlers. Each property reads
 * the wrapped response every time it is accessed, so its values come from that object and are not
 * copied at construction.
 */
using Ralmetra.Core.Comm.Data;
using Ralmetra.Core.Comm.Packets.Responses.Unlimited;
using System;

namespace Ralmetra.Reader.Sync
{
	public class UnlimitedStateUpdateEventArgs
	{
		private AbstractUnlimitedResponse updateOrigin;
		public long SecondsTillStateExpires
		{
			get
			{
				return updateOrigin.SecondsTillStateExpires;
			}
		}
		public DateTime StateExpiresUtc
		{
			get
			{
				return updateOrigin.StateExpiresUtc;
			}
		}
		public string ServerMessage
		{
			get
			{
				return updateOrigin.ServerMessage;
			}
		}
		public DateTime ServerTimestampUtc
		{
			get
			{
				return updateOrigin.ServerTimestampUtc;
			}
		}
		public UnlimitedState CurrentState
		{
			get
			{
				return updateOrigin.State;
			}
		}
		public UnlimitedError ErrorCode
		{
			get
			{
				return updateOrigin.ErrorCode;
			}
		}
		/// <summary>
		/// resp is not checked, so a null response makes every property getter throw.
		/// </summary>
		internal UnlimitedStateUpdateEventArgs(AbstractUnlimitedResponse resp)
		{
			updateOrigin = resp;
		}
	}
}
