/*
 * Static helpers that turn short names into FileWorker calls rooted at configured folders. Plugin
 * binaries live directly under Config.Instance.PluginFolder. Resources live under
 * Config.Instance.PluginResourceFolder, either at its root or in a subfolder named by the plugin
 * id. Each pluginId overload builds that subfolder path and then delegates in the same way as its
 * id-less twin. The save methods check for or create the target folder first, and only then open a
 * stream and copy into it with FileWorker.saveStream.
 */
using System;
using Ralmetra.Reader.Db;
using System.IO;
using System.Resources;

namespace Ralmetra.Reader.IO
{
	public class PluginsIO
	{
		public static string createFile ()
		{
			return FileWorker.createFile (Config.Instance.PluginFolder);
		}

		public static FileStream createFile (String name)
		{
			return FileWorker.createFileStream (Config.Instance.PluginFolder, name);
		}

		/// <summary>
		/// Unlike the other helpers here, dir is resolved under Config.Instance.DocumentFolder, not
		/// the plugin folder, before FileWorker creates name inside it.
		/// </summary>
		public static string createFile (string dir, string name)
		{
			dir = FileWorker.combinePaths (Config.Instance.DocumentFolder, dir);
			return FileWorker.createFile (dir, name, false);
		}

		public static string createDirectory ()
		{
			return FileWorker.createDirectory (Config.Instance.PluginFolder);
		}

		public static void createDirectory (String name)
		{
			FileWorker.createDirectory (Config.Instance.PluginFolder, name);
		}

		public static void remove (String file)
		{
			FileWorker.remove (file, Config.Instance.PluginFolder);
		}

		public static void removeAll ()
		{
			FileWorker.removeAll (Config.Instance.PluginFolder);
		}

		public static FileStream open (String fileName)
		{
			return FileWorker.open (fileName, Config.Instance.PluginFolder, true);
		}


		public static FileStream open (long pluginId, String fileName)
		{
			return FileWorker.open (fileName, Config.Instance.PluginFolder, true);
		}

		/// <summary>
		/// Creates the directory that holds fileName if none exists, then opens fileName and copies
		/// streamLen bytes from input into it. The opened stream goes to saveStream and is not
		/// disposed here.
		/// </summary>
		public static void savePlugin (String fileName, Stream input, uint streamLen)
		{
			// Path.GetDirectoryName gives the subfolder part of fileName, so "x/a.dll" yields "x",
			// and that subfolder is created under the plugin folder before open is called.
			if (!FileWorker.dirExists (Config.Instance.PluginFolder, Path.GetDirectoryName (fileName))) {
				FileWorker.createDirectory (Config.Instance.PluginFolder, Path.GetDirectoryName (fileName));
			}

			FileStream output = open (fileName);
			FileWorker.saveStream (input, output, streamLen);

		}

		/// <summary>
		/// Collects matches for two patterns in turn, so every .dll entry comes before every .exe
		/// entry in the returned array.
		/// </summary>
		public static FileInfo[] listPluginDlls ()
		{
			var fileInfos = new System.Collections.Generic.List<FileInfo> ();


			fileInfos.AddRange (FileWorker.listFiles (Config.Instance.PluginFolder, "*.dll", false));
			fileInfos.AddRange (FileWorker.listFiles (Config.Instance.PluginFolder, "*.exe", false));


			return fileInfos.ToArray ();
		}

		public static  bool fileExists (String name)
		{
			return FileWorker.fileExists (Config.Instance.PluginFolder, name);
		}

		public static bool directoryExists (String name)
		{
			return FileWorker.dirExists (Config.Instance.PluginFolder, name);
		}

		#region resources

		public static string createResourceFile ()
		{
			return FileWorker.createFile (Config.Instance.PluginResourceFolder);
		}

		/// <summary>
		/// Per-plugin resource paths are the resource folder, FileWorker.sep and the id joined in
		/// that order, so id 42 gives PluginResourceFolder + sep + "42".
		/// </summary>
		public static string createResourceFile (long pluginId)
		{
			return FileWorker.createFile (Config.Instance.PluginResourceFolder + FileWorker.sep + pluginId.ToString ());
		}

		public static FileStream createResourceFile (string name)
		{
			return FileWorker.createFileStream (Config.Instance.PluginResourceFolder, name);
		}

		public static FileStream createResourceFile (long pluginId, String name)
		{
			return FileWorker.createFileStream (Config.Instance.PluginResourceFolder + FileWorker.sep + pluginId.ToString (), name);
		}


		public static string createResourceDirectory ()
		{
			return FileWorker.createDirectory (Config.Instance.PluginResourceFolder);
		}

		public static void createResourceDirectory (long pluginId)
		{
			FileWorker.createDirectory (Config.Instance.PluginResourceFolder, pluginId.ToString ());
		}

		public static void createResourceDirectory (String name)
		{
			FileWorker.createDirectory (Config.Instance.PluginResourceFolder, name);
		}

		public static void createResourceDirectory (long pluginId, String name)
		{
			FileWorker.createDirectory (Config.Instance.PluginResourceFolder + FileWorker.sep + pluginId.ToString (), name);
		}

		public static void removeResource (String file)
		{
			FileWorker.remove (file, Config.Instance.PluginResourceFolder);
		}

		public static void removeResource (long pluginId, String file)
		{
			FileWorker.remove (file, Config.Instance.PluginResourceFolder + FileWorker.sep + pluginId.ToString ());
		}

		public static void removeAllResources ()
		{
			removeAllResources (false);
		}

		/// <summary>
		/// ignoreExceptions is handed straight to FileWorker.removeAll; the parameterless overload
		/// above passes false, while Temp.removeAll passes true to the same method.
		/// </summary>
		public static void removeAllResources (bool ignoreExceptions)
		{
			FileWorker.removeAll (Config.Instance.PluginResourceFolder, ignoreExceptions);
		}

		/// <summary>
		/// Empties the plugin's subfolder first, then removes the subfolder itself by its id name
		/// from the resource folder, so the contents are gone before the folder entry is deleted.
		/// </summary>
		public static void removeAllResources (long pluginId)
		{
			FileWorker.removeAll (FileWorker.combinePaths (Config.Instance.PluginResourceFolder, pluginId.ToString ()));
			FileWorker.remove (pluginId.ToString (), Config.Instance.PluginResourceFolder);
		}

		public static FileStream openResource (String fileName)
		{
			return FileWorker.open (fileName, Config.Instance.PluginResourceFolder, true);

		}

		public static FileStream openResource (long pluginId, String fileName)
		{
			// Path.Combine is used here, while other per-plugin methods use combinePaths or
			// FileWorker.sep; each of them places the id folder directly under the resource
			// folder.
			string p = Path.Combine (Config.Instance.PluginResourceFolder, pluginId.ToString ());
			return FileWorker.open (fileName, p, true);
		}


		/// <summary>
		/// Writes at the resource folder root; unlike savePlugin, the output stream is disposed by
		/// the using block once saveStream returns or throws.
		/// </summary>
		public static void saveResource (string fileName, Stream input, uint streamLen)
		{
			using (FileStream output = openResource (fileName)) {
				FileWorker.saveStream (input, output, streamLen);
			}
		}

		/// <summary>
		/// The per-plugin folder must exist before createResourceFile opens a stream inside it, so
		/// it is created first when missing; the stream is disposed when the copy ends or throws.
		/// </summary>
		public static void saveResource (long pluginId, string fileName, Stream input, uint streamLen)
		{

			if (!FileWorker.dirExists (Config.Instance.PluginResourceFolder, pluginId.ToString ())) {
				FileWorker.createDirectory (Config.Instance.PluginResourceFolder, pluginId.ToString ());
			}


			using (FileStream output = createResourceFile (pluginId, fileName)) {
				FileWorker.saveStream (input, output, streamLen);
			}

		}

		/// <summary>
		/// When the plugin's folder exists and isDir is false, name is checked as a file inside it;
		/// in every other case, including a missing plugin folder with isDir false, name is checked
		/// as a directory under that folder.
		/// </summary>
		public static bool resourceExists (long pluginId, String name, bool isDir)
		{
			string p = FileWorker.combinePaths (Config.Instance.PluginResourceFolder, pluginId.ToString ());
			if (FileWorker.dirExists (Config.Instance.PluginResourceFolder, pluginId.ToString ()) && !isDir) {
				return FileWorker.fileExists (p, name);
			} else {
				return FileWorker.dirExists (p, name);
			}
		}

		public static bool resourceDirExists (long pluginId)
		{
			return FileWorker.dirExists (Config.Instance.PluginResourceFolder, pluginId.ToString ());


		}
		#endregion
	}
}
