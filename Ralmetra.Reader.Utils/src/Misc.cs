/*
 * Removes local user data. deactivate clears the whole account state: it waits for automatic and
 * regular sync to finish, deactivates config and the document database, deletes the key store
 * file, plugin resources and time statistics, then removes the content folders of custom items.
 * EndUnlimited removes only unlimited items and their folders. Both read the folder names before
 * the database records are removed or deactivated.
 */
using System;
using Ralmetra.Reader.Db;
using Ralmetra.Reader.Db.Documents;
using Ralmetra.Core.Utils.Diag;
using Ralmetra.Reader.IO;
using System.Collections.Generic;
using Ralmetra.Reader.Sync.CustomSync.Auto;
using Ralmetra.Reader.Sync;

namespace Ralmetra.Reader.Utils
{
	public static class Misc
	{
		public static void deactivate()
		{			
			AutoSyncHandler.waitForAutoSyncFinish ();
			SyncManager.Instance.WaitForSyncEnd ();

			Config.Instance.deactivate();
			// Folder names are read now, while the database is still active, because DocDb is
			// deactivated before the folders are removed. Manual items are skipped, so their files
			// stay.
			List<string> dirs = new List<string>();
			foreach (DocumentInfo docInfo in DocumentInfo.AllCustom) {
				foreach (VersionInfo verInfo in docInfo.Versions) {
					if (!verInfo.IsManual) {
						dirs.Add (verInfo.FileName);
					}
				}
			}
			System.IO.File.Delete (DocDb.Instance.KeyStore.StoreFile);
			PluginsIO.removeAllResources(true);
			DocDb.Instance.deactivate();

			TimeStatsInfo.clearStats(null);
			
			foreach (string dir in dirs) {
				// A failing folder is logged and skipped so the remaining folders are still
				// removed.
				try {
					Docs.remove (dir);
				} catch (Exception e) {
					Log.Warning ((string)null, "[deactivate] unable to delete dir {0}: {1}", dir, e);
				}
			}
			Config.Instance.UserBrand = string.Empty;
			SyncManager.Instance.ResetUnlimitedState ();
		}

		public static void EndUnlimited()
		{
			AutoSyncHandler.waitForAutoSyncFinish ();
			SyncManager.Instance.WaitForSyncEnd ();

			List<string> dirs = new List<string>();
			SearchArgument args = new SearchArgument();
			args.OnlyUnlimited = true;
			// Names are gathered before RemoveAllUnlimited deletes the records they come from.
			foreach (VersionInfo verInfo in ItemSearch.FindAll(args)) {
				dirs.Add (verInfo.FileName);
			}
			VersionInfo.RemoveAllUnlimited ();
			foreach (string dir in dirs) {
				try {
					Docs.remove (dir);
				} catch (Exception e) {
					Log.Warning ((string)null, "[deactivate] unable to delete dir {0}: {1}", dir, e);
				}
			}
		}
	}
}
