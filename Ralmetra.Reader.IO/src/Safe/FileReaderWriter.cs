/*
 * Opens a file through FileWorker, hands a reader or writer to a caller's action, and reacts to
 * IOException by trying to recover the file. Recovery first tries to delete the file. If that
 * fails, it renames the file to a free name. If that also fails, it throws
 * CorruptedFilesystemException. Readers swallow the original exception once recovery succeeds.
 * Writers always rethrow it after recovery.
 */
using System;
using System.IO;
using Ralmetra.Core.Utils.Diag;

namespace Ralmetra.Reader.IO.Safe
{
	class ZeroLengthException : IOException
	{
		public ZeroLengthException() : base()
		{
		}
	}

	public class CorruptedFilesystemException : IOException
	{
		public CorruptedFilesystemException()
			: base()
		{
		}
		
	}

	public class SafeFileReader
	{
		/// <summary>
		/// If delete throws, underscores are prepended until FileWorker.Exists is false: "data.bin"
		/// becomes "_data.bin", or "__data.bin" when "_data.bin" is taken, and the file is moved
		/// there; a failure at that stage becomes CorruptedFilesystemException.
		/// </summary>
		private static void tryToRecover(string filename, Exception ex)
		{
			Log.Error("[SafeFileReader] Using {0}: {1} {2} {3}. Trying to recover",
			                filename, ex.GetType().Name, ex.Message, ex.StackTrace);
			try
			{
				SafeIO.TryRecover();
				Log.Warning("SafeFileReader", "Using {0}: sd remounted. trying to delete file.", filename);
				FileWorker.Delete(filename);
			}
			catch
			{
				Log.Warning("SafeFileReader", "Could not delete file {0}. Trying to rename", filename);
				try
				{
					SafeIO.TryRecover();
					string newname = filename;
					do
					{
						newname = "_" + newname;
					} while(FileWorker.Exists(newname));

					FileWorker.Move(filename, newname);
					Log.Warning("SafeFileReader", "file {0} renamed to {1}", filename, newname);
				}
				catch
				{
					Log.Error("[SafeFileReader] Could not rename file.");
					throw new CorruptedFilesystemException();
					
				}
			}
		}

		public static void Using(string filename, Action<StreamReader> action)
		{
			try
			{
				using(var stream = FileWorker.OpenRead(filename))
				{
					// An empty file raises ZeroLengthException, which is an IOException, so it
					// reaches the catch below and goes through recovery instead of reaching
					// action.
					if (stream.Length == 0)
						throw new ZeroLengthException();

					using (var reader = new StreamReader(stream))
					{
						action(reader);
					}
				}
			}
			catch(FileNotFoundException)
			{
				// FileNotFoundException derives from IOException, so this clause has to come first
				// for a missing file to be rethrown without recovery.
				throw;
			}
			catch(IOException ex)
			{
				// No rethrow follows recovery, so the caller returns normally even though action
				// may not have run or finished.
				tryToRecover(filename, ex);
			}
		}

		public static void UsingBin(string filename, Action<BinaryReader> action)
		{
			try
			{
				using(var stream = FileWorker.OpenRead(filename))
				{
					if (stream.Length == 0)
						throw new ZeroLengthException();

					using (var reader = new BinaryReader(stream))
					{
						action(reader);
					}
				}
			}
			catch(IOException ex)
			{
				// With no FileNotFoundException clause here, a missing file also goes through
				// recovery.
				tryToRecover(filename, ex);
			}
		}
	}

	public class SafeFileWriter
	{
		private static void tryToRecover(string filename, Exception ex)
		{
			Log.Error("[SafeFileWriter] Using {0}: {1} {2} {3}. Trying to recover",
			                filename, ex.GetType().Name, ex.Message, ex.StackTrace);
			try
			{
				SafeIO.TryRecover();
				Log.Warning("SafeFileWriter", "Using {0}: sd remounted. trying to delete file.", filename);
				FileWorker.Delete(filename);
				return;
			}
			catch
			{
				Log.Warning("SafeFileWriter", "Could not delete file {0}. Trying to rename", filename);
				try
				{
					SafeIO.TryRecover();
					string newname = filename;
					do
					{
						newname = "_" + newname;
					} while(FileWorker.Exists(newname));

					FileWorker.Move(filename, newname);
					Log.Warning("SafeFileWriter", "file {0} renamed to {1}", filename, newname);
					return;
				}
				catch
				{
					Log.Error("[SafeFileWriter] Could not rename file.");
					throw new CorruptedFilesystemException();
				}
			}

		}

		public static void Using(string filename, FileMode mode, bool sync, Action<StreamWriter> action)
		{
			try
			{
				using(Stream stream = FileWorker.Open(filename, mode))
				{
					using (var writer = new StreamWriter(stream))
					{
						action(writer);
					}
				}
			}
			catch(IOException ex)
			{
				tryToRecover(filename, ex);
				// After recovery the original IOException is rethrown, so a write failure still
				// reaches the caller.
				throw;
			}
		}


		public static void UsingBin(string filename, FileMode mode, bool sync, Action<BinaryWriter> action)
		{
			try
			{
				using(Stream stream = FileWorker.Open(filename, mode))
				{
					using (var writer = new BinaryWriter(stream))
					{
						action(writer);
					}
				}
			}
			catch(IOException ex)
			{
				tryToRecover(filename, ex);
				throw;
			}
		}

	}

	public class SafeIO
	{
		public static void TryRecover()
		{
		}
	}
}
