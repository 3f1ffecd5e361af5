/*
 * Helpers for files and folders under Config.Instance.TempFolder, delegating to FileWorker. The
 * static constructor runs before the first use of any member. It creates the folder if missing, or
 * otherwise empties it, so each process starts with a clean temp folder.
 */
using System;
using Ralmetra.Reader.Db;
using System.IO;
using Ralmetra.Core.Utils.Diag;

namespace Ralmetra.Reader.IO
{

	public class Temp
	{
		#region static

		static Temp ()
		{
			Log.Verbose ("Temp", "temp folder = {0}", Config.Instance.TempFolder);
			if (!Directory.Exists (Config.Instance.TempFolder)) {
				Directory.CreateDirectory (Config.Instance.TempFolder);
			} else {
				removeAll ();

			}
		}

		public static string GetAbsolutePath (string fileOrDir)
		{

			return FileWorker.GetAbsolutePath (Config.Instance.TempFolder, fileOrDir);
		}

		public static string createFile ()
		{

			// The value from FileWorker.createFile is joined onto the temp folder with
			// Path.Combine, which returns it unchanged if it is already absolute; the name
			// overload below returns FileWorker's value as is.
			string pth = FileWorker.createFile (Config.Instance.TempFolder);
			return Path.Combine (Config.Instance.TempFolder, pth);
		}

		public static string createFile (String name)
		{
			return FileWorker.createFile (Config.Instance.TempFolder, name);
		}

		public static FileStream createFileStream (String name)
		{
			return FileWorker.createFileStream (Config.Instance.TempFolder, name);
		}


		public static string createDirectory ()
		{
			return FileWorker.createDirectory (Config.Instance.TempFolder);
		}

		public static void createDirectory (String name)
		{
			FileWorker.createDirectory (Config.Instance.TempFolder, name);
		}

		public static bool fileExists (String name)
		{
			return FileWorker.fileExists (Config.Instance.TempFolder, name);
		}

		public static void remove (String file)
		{
			FileWorker.remove (file, Config.Instance.TempFolder);
		}

		public static void removeAll ()
		{
			// Passes true for the flag PluginsIO names ignoreExceptions; this method also runs
			// from the static constructor.
			FileWorker.removeAll (Config.Instance.TempFolder, true);
		}

		public static FileStream open (String fileName)
		{
			return FileWorker.open (fileName, Config.Instance.TempFolder, true);
		}
		#endregion
	}
}
