/*
 * Holds the idle-disconnect logic for the wifi connection. checkConnectionThread loops, sleeping
 * half the configured WifiTimeout each round, and disconnects once lastWifiUse lies at least a
 * full timeout in the past. It reads lastWifiUse and clears running under locker.
 * requiresConnection marks as network-dependent synchronization, activation, every catalogue
 * screen, and the wall when the wall settings ask for it.
 */
using System;
using Ralmetra.Core.Utils.Diag;
using Ralmetra.Reader.Native;
using System.Threading;

namespace Ralmetra.Reader.ControlFlow
{
	class WifiConnectionController
	{
		private ApplicationState state;
		
		private Boolean running = false;

		private DateTime lastWifiUse = DateTime.MinValue;

		private readonly Object locker = new Object();

		internal WifiConnectionController(ApplicationState state)
		{
			this.state = state;
		}

		internal void appStateChange()
		{
		}

		private bool requiresConnection(ApplicationScreen curr)
		{
			switch (curr)
			{
				case (ApplicationScreen.SYNCHRONIZATION):
				case (ApplicationScreen.CATALOGUE):
				case (ApplicationScreen.CATALOGUE_BOOKS):
				case (ApplicationScreen.CATALOGUE_APPS):
				case (ApplicationScreen.CATALOGUE_PAPERS):
				case (ApplicationScreen.CATALOGUE_SEARCH_RESULTS):
				case (ApplicationScreen.CATALOGUE_ITEM_DETAILS):
				case (ApplicationScreen.CATALOGUE_GENRES_LIST):
				case (ApplicationScreen.CATALOGUE_GENRE_ITEMS):
				case (ApplicationScreen.CATALOGUE_ARCHIVE_ISSUE_LIST):
				case (ApplicationScreen.CATALOGUE_ARCHIVE_ISSUE):
					return true;
				case (ApplicationScreen.WALL):
					return Ralmetra.Reader.Db.Config.Instance.WallSettings.WallRequiresConnection;
				case (ApplicationScreen.ACTIVATION):
					return true;
				default:
					return false;
			}
		}

		private void checkConnectionThread()
		{
			try
			{
				while (true)
				{
					// Minutes to milliseconds: a WifiTimeout of 10 gives 600000 ms, clamped to
					// int.MaxValue for Thread.Sleep, which then waits 300000 ms.
					long checkInterval = Ralmetra.Reader.Db.Config.Instance.WifiTimeout * 60L * 1000L;
					if (checkInterval > int.MaxValue) checkInterval = int.MaxValue;
					Thread.Sleep((int)(checkInterval / 2));
					if (Ralmetra.Reader.Db.Config.Instance.WifiTimeout <= 0) 
					{
						// give up now; wifi timeout zero or less means infinite wifi accessibility
						return;
					}
					lock (locker)
					{
						// With lastWifiUse still at DateTime.MinValue the elapsed time is
						// enormous, so a connection with no recorded use is dropped at the first
						// check.
						if ((DateTime.Now.Subtract(lastWifiUse).Ticks / TimeSpan.TicksPerMillisecond) >= checkInterval)
						{
							Log.Warning((string)null, "disconnecting idle wifi");
							Platform.Instance.WifiConnection.disconnect();
							running = false;
							return;
						}
					}
				}
			}
			catch
			{
				// Any exception, including one from disconnect, ends the loop and marks the check
				// as not running.
				lock (locker)
				{
					running = false;
				}
			}
		}
	}
}
