/*
 * Builds an update event from an unlimited-state response and stores that state in the config
 * singleton, returning null when storing throws.
 */
using System;
using Ralmetra.Core.Comm.Packets.Responses.Unlimited;
using Ralmetra.Core.Utils.Diag;
using Ralmetra.Reader.Db;

namespace Ralmetra.Reader.Sync
{
	public class UnlimitedManager
	{
		internal UnlimitedStateUpdateEventArgs Process(AbstractUnlimitedResponse resp)
		{
			UnlimitedStateUpdateEventArgs info = new UnlimitedStateUpdateEventArgs(resp);
			try
			{
				Reader.Db.Config.Instance.UpdateUnlimitedState(resp);
				return info;
			}
			catch (Exception e)
			{
				Log.Error("failed to process unlimited update: {0}", e);
				// Callers get null instead of the exception, so they must check for it.
				return null;
			}
		}
	}
}
