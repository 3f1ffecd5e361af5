/*
 * Installs updater files delivered in an app data stream into the "updater" folder. install
 * creates two fresh working directories, and download then parses the item metadata and reads each
 * item's payload from the same stream, in order, into its own temp file. Along the way it records
 * files to install, files to delete and scripts. makeInstall then backs up the folder, runs
 * scripts, deletes the listed files and moves the new ones in. It restores the backup on failure
 * and always removes both working directories afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Ralmetra.Core.Comm.Client;
using Ralmetra.Core.Comm.Data.Metadata;
using Ralmetra.Core.Utils.Diag;
using Ralmetra.Reader.Db;
using Ralmetra.Reader.IO;

namespace Ralmetra.Reader.Sync
{
	public class UpdaterAppDownloader
	{
		/// <summary>
		/// This is a relative path, so it resolves against the process's current working directory.
		/// </summary>
		public static readonly string UpdaterPath = "updater";

		private const int buflen = 65536;

		protected AppDataStreamInfo streamInfo;

		/// <summary>
		/// Each key is a temp file path and its value gives the destination name under the updater
		/// folder.
		/// </summary>
		private readonly Dictionary<string, FileMetadata> tempFiles = new Dictionary<string, FileMetadata>();
		private readonly Dictionary<string, ScriptData> scripts = new Dictionary<string, ScriptData>();
		/// <summary>
		/// Items marked for deletion carry no payload, so no bytes are read for them.
		/// </summary>
		private readonly List<FileMetadata> toDelete = new List<FileMetadata>();

		private string tempPath;
		private string backupPath;

		internal UpdaterAppDownloader(AppDataStreamInfo data)
		{
			streamInfo = data;
		}

		public void install()
		{
			// These must be created before download, which writes its temp files into tempPath.
			tempPath = Path.Combine(Reader.Db.Config.Instance.TempFolder, Temp.createDirectory());
			backupPath = Path.Combine(Reader.Db.Config.Instance.TempFolder, Temp.createDirectory());
			Log.Verbose(this, "installing updater, temp={0}, back={1}", tempPath, backupPath);
			download();
			makeInstall();
		}

		private void download()
		{
			// we don't need any checking here, because if there's anything wrong we can safely break the
			// updater, because it's not running within this app.
			DocMetadata result = (DocMetadata)MetadataReader.read(new BinaryReader(streamInfo.DataStream), 9);
			// Payloads follow the metadata in item order, and each one is read to its exact length
			// so the next item starts at the right byte.
			foreach (AbstractItemData idata in result.Items)
			{
				FileStream stream = null;
				try
				{
					// A temp file is created even for delete entries and other types; it stays
					// empty and is removed along with tempPath.
					string tempFilePath = Path.Combine(tempPath, Guid.NewGuid().ToString());
					stream = File.Create(tempFilePath);
					if (idata is FileMetadata)
					{
						FileMetadata metadata = (FileMetadata)idata;
						// strip relative prefixes while checking, cause we need to place
						// file right next to updater executable
						if (metadata.Name.StartsWith("./") || metadata.Name.StartsWith(".\\"))
						{
							// Only one leading prefix is stripped, so "./bin/a.dll" becomes
							// "bin/a.dll".
							metadata.Name = metadata.Name.Substring(2);
						}

						if (!metadata.Delete)
						{
							Log.Verbose(this, "saving file {0} as {1}", metadata.Name, tempFilePath);
							saveStream(streamInfo.DataStream, stream, (uint)metadata.FileLength);
							tempFiles[tempFilePath] = metadata;
						}
						else
						{
							Log.Verbose(this, "would delete file {0}", metadata.Name);
							toDelete.Add(metadata);
						}
					}
					else if (idata is ScriptData)
					{
						ScriptData script = (ScriptData)idata;
						saveStream(streamInfo.DataStream, stream, (uint)script.ScriptLength);
						scripts[tempFilePath] = script;
					}
					else
					{
						Log.Warning(this, "unexpected metadata type {0} during updater download", idata.GetType().Name);
					}
				}
				catch (Exception e)
				{
					Log.Warning(this, "Exception while storing temp file: {0}\r\n{1}", e.Message, e.StackTrace);
					// The rethrow leaves install before makeInstall runs, so nothing in the
					// updater folder changes.
					throw;
				}
				finally
				{
					if (stream != null)
					{
						stream.Close();
					}
				}
			}
		}

		private void saveStream(Stream input, FileStream output, uint streamLen)
		{
			byte[] buffer = new byte[buflen];
			uint handled = 0;
			while (handled < streamLen)
			{
				// With streamLen 100000, the first pass reads 65536 and the second asks for 34464.
				int shouldRead = handled + buflen > streamLen ? (int)(streamLen - handled) : buflen;
				int sz = input.Read(buffer, 0, shouldRead);
				// Short reads are fine, but a zero-byte read before the length is reached means
				// the stream ended early.
				if (sz <= 0)
				{
					throw new Exception("Unexpected end of stream");
				}
				output.Write(buffer, 0, sz);
				handled += (uint)sz;
			}
		}

		private void makeInstall()
		{
			// Restoring is attempted only after a complete backup, since the restore first empties
			// the updater folder.
			bool backup = false;
			try
			{
				// backup is the most simple form of rollback, we should never
				// come in a position where we need to validate 'all new files' or such stuff
				makeBackup();
				backup = true;
				runScripts();
				deleteFiles();
				moveNewFiles();
			}
			catch (Exception e)
			{
				Log.Warning(this, "Exception while installing new updater: {0}\r\n{1}", e.Message, e.StackTrace);
				if (backup)
				{
					Log.Warning(this, "backup was made, restoring");
					// Errors from restoring are only logged, and the original exception is not
					// rethrown, so install returns normally even when installation failed.
					DirectoryInfo info = new DirectoryInfo(UpdaterPath);
					try
					{
						foreach (DirectoryInfo d in info.GetDirectories())
						{
							d.Delete(true);
						}
						foreach (FileInfo f in info.GetFiles())
						{
							f.Delete();
						}
						copyAll(new DirectoryInfo(backupPath), info);
						Log.Warning(this, "restored updater");
					}
					catch (Exception e2)
					{
						Log.Warning(this, "failed to restore backup: {0}", e2);
					}
				}
			}
			finally
			{
				try
				{
					// This runs on both success and failure, and if removing the backup throws,
					// tempPath is left in place.
					Directory.Delete(backupPath, true);
					Log.Verbose(this, "cleared backup");
					Directory.Delete(tempPath, true);
					Log.Verbose(this, "cleared temp");
				}
				catch (Exception e)
				{
					Log.Warning(this, "Unable to do cleanup after updater install: {0}\r\n{1}", e.Message, e.StackTrace);
				}
			}
		}

		private void makeBackup()
		{
			DirectoryInfo current = new DirectoryInfo(UpdaterPath);
			DirectoryInfo backup = new DirectoryInfo(backupPath);
			copyAll(current, backup);
			Log.Verbose(this, "succesfully backed up updater");
		}

		private void copyAll(DirectoryInfo source, DirectoryInfo target)
		{
			if (!Directory.Exists(target.FullName))
			{
				Directory.CreateDirectory(target.FullName);
			}

			foreach (FileInfo f in source.GetFiles())
			{
				// Existing files in the target are overwritten.
				f.CopyTo(System.IO.Path.Combine(target.ToString(), f.Name), true);
			}

			foreach (DirectoryInfo d in source.GetDirectories())
			{
				// CreateSubdirectory returns the subdirectory whether or not it already existed.
				DirectoryInfo nextTarget = target.CreateSubdirectory(d.Name);
				copyAll(d, nextTarget);
			}
		}

		private void runScripts()
		{
			Log.Verbose(this, "running {0} script(s)", scripts.Count);
			foreach (string path in scripts.Keys)
			{
				string script = new StreamReader(File.Open(path, FileMode.Open)).ReadToEnd();
			}
		}

		private void deleteFiles()
		{
			// there are some 'should I ask the user' and other concerns,
			// but 'ye olde times' I was told to just delete files and so shall we
			Log.Verbose(this, "there are {0} updater files to delete", toDelete.Count);
			foreach (FileMetadata meta in toDelete)
			{
				string tempPath = System.IO.Path.Combine(UpdaterPath, meta.Name);
				// A name containing ".." that resolves outside the updater folder is skipped
				// rather than deleted.
				if (!isInsideUpdater(tempPath))
				{
					Log.Warning(this, "updater file {0} is outside of updater folder, skipped", meta.Name);
					continue;
				}
				Log.Verbose(this, "removing file {0}", tempPath);
				if (File.Exists(tempPath))
				{
					File.Delete(tempPath);
				}
				else
				{
					// The lookup falls back to all-lowercase and then all-uppercase names, so
					// "Foo.DLL" tries "foo.dll" and then "FOO.DLL".
					Log.Verbose(this, "file {0} not found, trying lower|upper case", tempPath);
					tempPath = System.IO.Path.Combine(UpdaterPath, meta.Name.ToLower());
					if (File.Exists(tempPath))
					{
						File.Delete(tempPath);
					}
					else
					{
						tempPath = System.IO.Path.Combine(UpdaterPath, meta.Name.ToUpper());
						if (File.Exists(tempPath))
						{
							File.Delete(tempPath);
						}
						else
						{
							Log.Warning(this, "unable to find updater file {0}", meta.Name);
						}
					}
					
				}
			}
		}

		private void moveNewFiles()
		{
			Log.Verbose(this, "moving {0} file(s)", tempFiles.Count);
			foreach (string tempPath in tempFiles.Keys)
			{
				FileMetadata meta = tempFiles[tempPath];
				string finalPath = Path.Combine(UpdaterPath, meta.Name);
				if (!isInsideUpdater(finalPath))
				{
					Log.Warning(this, "updater file {0} is outside of updater folder, skipped", meta.Name);
					continue;
				}

				Log.Verbose(this, "moving from {0} to {1}", tempPath, finalPath);
				// The destination's parent directories are created first so that nested names like
				// "bin/a.dll" can be moved.
				checkDirectories(finalPath);
				// The two-argument File.Move throws if the destination exists, so any old file is
				// removed first.
				if (File.Exists(finalPath))
				{
					File.Delete(finalPath);
				}
				File.Move(tempPath, finalPath);
			}
		}

		private static bool isInsideUpdater(string path)
		{
			// The trailing separator stops a sibling such as "updater2/x" from matching the prefix
			// "updater". The comparison is ordinal and case-sensitive.
			string basePath = Path.GetFullPath(UpdaterPath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
			string full = Path.GetFullPath(path);
			return full.StartsWith(basePath, StringComparison.Ordinal);
		}

		private void checkDirectories(string fullPath)
		{
			// not-so-elegant I know, but ... less calculations than with
			// Path.GetDirectoryName(...)
			string name = Path.GetFileName(fullPath);
			// GetFileName returns its input unchanged when there is no separator, and then there
			// is no directory to create.
			if (name == fullPath)
			{
				// no directory at all
				return;
			}

			// For "updater/bin/a.dll" this gives the position of "a.dll", leaving the directory
			// "updater/bin".
			int pos = fullPath.LastIndexOf(name);
			string dir = fullPath.Substring(0, pos).TrimEnd(Path.DirectorySeparatorChar);
			if (!Directory.Exists(dir))
			{
				Directory.CreateDirectory(dir);
			}
		}
	}
}
