/*
 * Wraps an IUsbDevice as a mounted reader. Book files in the documents folder are listed through
 * the EncryptedRalmetraFile filter, and each book's Ralmetra id is read from its header with
 * SlimMobiFile. On that basis the class collects reading positions, rewrites license end dates,
 * deletes books, copies new books in, and stores the device id file. Reading stats come from the
 * newest .mbs file in the book's .sdr folder, otherwise from an .mbp file beside the book, and
 * each is handed to its processor by extension. Per-file failures in these passes are logged and
 * skipped, so one bad book does not stop the rest.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Ralmetra.Core.MobiSlim;
using Ralmetra.Kindle.UsbCommon.Extensions;
using Ralmetra.Kindle.UsbCommon.Filters;
using Ralmetra.Kindle.UsbCommon.Mbp;
using Ralmetra.Kindle.UsbCommon.Mbs;
using Ralmetra.Kindle.Utils.Client.Extensions;
using Optional;
using Optional.Unsafe;

namespace Ralmetra.Kindle.UsbCommon
{
	public class MountedDevice : IMountedDevice
	{
		#region Constants

		/// <summary>
		/// These constants are compared against lowercased extensions in GetReadLocationFromMeta,
		/// so they must stay lowercase.
		/// </summary>
		private const string MbpStatsExtension = ".mbp";
		private const string MbsStatsExtension = ".mbs";
		private const string SdrExtension = ".sdr";

		#endregion

		#region Fields

		private readonly IUsbDevice _usbDevice;
		/// <summary>
		/// Used for every listing of the documents folder. It is built from the same device it
		/// filters.
		/// </summary>
		private readonly IFileFilter _bookFileFilter;

		#endregion

		#region Constructor

		public MountedDevice(IUsbDevice usbDevice)
		{
			_usbDevice = usbDevice ?? throw new ArgumentNullException(nameof(usbDevice));
			_bookFileFilter = new EncryptedRalmetraFile(usbDevice);
		}

		#endregion

		#region IMountedDevice members

		public string Pid => _usbDevice.Pid;

		public bool IsSerialEnteredManually => _usbDevice.IsSerialEnteredManually;

		public KindleType Type => _usbDevice.Type;

		public void UpdateUsingUserSerial(string serial)
		{
			_usbDevice.UpdateUsingUserSerial(serial);
		}

		public async Task<IEnumerable<DeviceBookMeta>> CollectRalmetraBooksOnDevice()
		{
			this.LogDebug($"{nameof(CollectRalmetraBooksOnDevice)} for device {this}");

			// When the documents folder is missing, nothing is listed and an empty sequence is
			// returned.
			if (!DoesBooksDirectoryExists())
			{
				return Enumerable.Empty<DeviceBookMeta>();
			}

			var files = await ListFilteredBookFiles();
			// files is a List behind the interface, so Count() here does not run the filter again.
			var result = new List<DeviceBookMeta>(files.Count());

			foreach (var mobiFile in files)
			{
				// A file whose id cannot be found adds no entry. An exception while loading one
				// file is logged and the loop continues.
				try
				{
					(await ReadRalmetraBookIdFromMobiFile(mobiFile)).MatchSome(id =>
					{
						result.Add(new DeviceBookMeta(id, mobiFile));
					});
				}
				catch (Exception e)
				{
					this.LogError("CollectRalmetraBooksOnDevice exception", e);
				}
			}

			if (result.Any())
			{
				this.LogDebug($"{nameof(CollectRalmetraBooksOnDevice)} found {string.Join(", ", result)} Ralmetra books");
			}
			else
			{
				this.LogDebug($"{nameof(CollectRalmetraBooksOnDevice)} no Ralmetra books found");
			}

			return result;
		}

		private bool DoesBooksDirectoryExists()
		{
			bool result = _usbDevice.CheckDirectoryExists(UsbConstants.KindleDocumentsDir);
			this.LogDebug($"{nameof(DoesBooksDirectoryExists)} returns {result} for \"{UsbConstants.KindleDocumentsDir}\"");
			return result;
		}

		private async Task<IEnumerable<string>> ListFilteredBookFiles()
		{
			var files = _usbDevice.EnumerateFiles(UsbConstants.KindleDocumentsDir);
			// The filter is awaited file by file, so the list keeps the device's enumeration
			// order.
			var filteredFiles = await FilterFiles(files, _bookFileFilter);
			this.LogDebug($"{nameof(ListFilteredBookFiles)} found {filteredFiles.Count} file(s)");
			return filteredFiles;
		}

		private async Task<List<string>> FilterFiles(IEnumerable<string> files, IFileFilter filter)
		{
			this.LogDebug($"FilterFiles started");
			var result = new List<string>();

			foreach (var file in files)
			{
				if (await filter.AcceptAsync(file))
				{
					result.Add(file);
				}
			}

			this.LogDebug($"FilterFiles finished");
			return result;
		}

		/// <summary>
		/// The returned Option is None when the header has no id. Open or parse errors are not
		/// caught here and reach the caller's catch.
		/// </summary>
		private async Task<Option<long>> ReadRalmetraBookIdFromMobiFile(string mobiFilePath)
		{
			using var stream = _usbDevice.OpenFile(mobiFilePath);
			var file = await SlimMobiFile.LoadAsync(stream);
			var opt = file.GetRalmetraBookId();
			opt.Match(id => this.LogDebug($"{nameof(ReadRalmetraBookIdFromMobiFile)} found id={id} in file \"{mobiFilePath}\""),
				() => this.LogDebug($"{nameof(ReadRalmetraBookIdFromMobiFile)} id not found in file \"{mobiFilePath}\""));
			return opt;
		}

		public async Task<ReadLocation[]> CollectReadingStats(IFileFilter filter = null)
		{
			this.LogDebug($"{nameof(CollectReadingStats)} for device {this}");

			if (!DoesBooksDirectoryExists())
			{
				return Array.Empty<ReadLocation>();
			}

			var files = await ListFilteredBookFiles();
			// Reading positions are gathered only for files that passed the device's book filter.
			return await CollectStats(files);
		}

		private async Task<ReadLocation[]> CollectStats(IEnumerable<string> mobiFiles)
		{
			var result = new List<ReadLocation>(mobiFiles.Count());

			foreach (var mobiFilePath in mobiFiles)
			{
				try
				{
					// The .sdr folder's .mbs file takes priority. The .mbp file next to the book
					// is checked only when the .sdr lookup gives None.
					var metaPath = GetSdrMetaPath(mobiFilePath)
						.Else(() => GetMbpMetaPath(mobiFilePath));

					if (!metaPath.HasValue)
					{
						this.LogWarning($"CollectStats no meta file found for {mobiFilePath}");
						continue;
					}

					// A location is added only if the meta file yields one and the book also has a
					// readable id. If no id is read, the book is left out without a log line.
					await (await GetReadLocationFromMeta(mobiFilePath, metaPath.ValueOrFailure())).MatchSomeAsync(
						async readLocation =>
						{
							(await ReadRalmetraBookIdFromMobiFile(mobiFilePath)).MatchSome(idOption =>
							{
								result.Add(new ReadLocation(readLocation, idOption));
							});
						});
				}
				catch (Exception e)
				{
					this.LogError($"CollectStats failed to process meta file for \"{mobiFilePath}\"", e);
				}
			}

			return result.ToArray();
		}

		private Option<string> GetSdrMetaPath(string mobiFilePath)
		{
			// Example: documents/123.azw gives documents/123.sdr, which must exist as a directory.
			string sdrPath = Path.ChangeExtension(mobiFilePath, SdrExtension);

			if (!_usbDevice.CheckDirectoryExists(sdrPath))
			{
				return Option.None<string>();
			}

			var files = _usbDevice.EnumerateFiles(sdrPath, $"*{MbsStatsExtension}").ToList();

			if (files.Any())
			{
				// With several .mbs files, the one with the latest LastWriteTime is chosen.
				return files
					.Select(_usbDevice.GetFileInfo)
					.OrderByDescending(x => x.LastWriteTime.ValueOrDefault())
					.First()
					.FullName
					.Some();
			}

			return Option.None<string>();
		}

		private Option<string> GetMbpMetaPath(string mobiFilePath)
		{
			// Example: 123.azw becomes 123.mbp. The path must exist as a file, not a folder.
			var mbpPath = Path.ChangeExtension(mobiFilePath, MbpStatsExtension);

			if (_usbDevice.CheckFileExists(mbpPath))
			{
				return mbpPath.Some();
			}

			return Option.None<string>();
		}

		private async Task<Option<ReadLocation>> GetReadLocationFromMeta(string mobiFilePath, string metaFilePath)
		{
			// Lowercasing lets names like .MBS or .Mbp match the lowercase constants.
			var ext = Path.GetExtension(metaFilePath).ToLower();

			switch (ext)
			{
				case MbsStatsExtension:
					return (await MbsProcessor.ProcessMetaAsync(_usbDevice, mobiFilePath, metaFilePath)).SomeNotNull();
				case MbpStatsExtension:
					return (await MbpProcessor.ProcessMetaAsync(_usbDevice, mobiFilePath, metaFilePath)).SomeNotNull();
				default:
					// Any other extension gives None, so CollectStats adds nothing for that book.
					this.LogDebug($"{nameof(GetReadLocationFromMeta)} unknown file extension \"{ext}\"");
					return Option.None<ReadLocation>();
			}
		}

		public async Task UpdateLicenseExpiration(DateTime expiration, long[] bookIds)
		{
			this.LogDebug($"{nameof(UpdateLicenseExpiration)} {nameof(expiration)}={expiration} for device {this}");

			if (!DoesBooksDirectoryExists())
			{
				return;
			}

			var files = await ListFilteredBookFiles();

			// Files are updated one after another. UpdateFileLicense catches its own errors, so
			// one failure does not stop the others.
			foreach (var file in files)
			{
				await UpdateFileLicense(file, expiration, bookIds);
			}
		}

		private async Task UpdateFileLicense(string file, DateTime expiration, IEnumerable<long> bookIds)
		{
			this.LogDebug($"{nameof(UpdateFileLicense)} {nameof(file)}=\"{file}\", {nameof(expiration)}={expiration}");

			try
			{
				using var stream = _usbDevice.OpenFile(file);
				SlimMobiFile mobiFile = await SlimMobiFile.LoadAsync(stream);

				// The license changes only when the embedded id is in bookIds. A file without an
				// id counts as not owned.
				var found = mobiFile.GetRalmetraBookId()
					.Map(id => bookIds.Any(_ => _ == id))
					.ValueOr(false);

				if (!found)
				{
					this.LogDebug($"{nameof(UpdateFileLicense)} not updating license for \"{file}\" - current user does not own it");
					return;
				}

				DateTime? currentExpiration = mobiFile.PrimaryHeader.EndLicenseDate;
				this.LogDebug($"{nameof(UpdateFileLicense)} current expiration is {currentExpiration}");

				// The header is updated on the loaded file first. The same opened stream is then
				// handed to SaveFile for the same path.
				await mobiFile.UpdateLicenseEndAsync(expiration);
				_usbDevice.SaveFile(stream, file);
			}
			catch (Exception e)
			{
				this.LogReport(e, $"{nameof(UpdateFileLicense)} exception");
			}
		}

		public async Task DeleteBooksFromDevice(IEnumerable<long> bookIds)
		{
			this.LogDebug($"{nameof(DeleteBooksFromDevice)} started");

			// The finally block logs completion even after the early return or an error.
			try
			{
				if (!DoesBooksDirectoryExists())
				{
					return;
				}

				var files = await ListFilteredBookFiles();

				foreach (var bookFilePath in files)
				{
					try
					{
						// Only files named by a number are candidates. Example: 123.azw gives 123.
						// Any other name is skipped before the file is opened.
						if (!long.TryParse(Path.GetFileNameWithoutExtension(bookFilePath), out long id))
						{
							continue;
						}

						// A file is deleted only when its numeric name is in bookIds and an id can
						// also be read from its header.
						if (!bookIds.Contains(id))
						{
							continue;
						}

						(await ReadRalmetraBookIdFromMobiFile(bookFilePath)).MatchSome(idOption =>
						{
							this.LogDebug($"{nameof(DeleteBooksFromDevice)} removing file \"{bookFilePath}\"");
							_usbDevice.DeleteFile(bookFilePath);
						});
					}
					catch (Exception e)
					{
						this.LogError("DeleteBooksFromDevice exception", e);
					}
				}
			}
			finally
			{
				this.LogDebug($"{nameof(DeleteBooksFromDevice)} finished");
			}
		}

		public void CopyToKindle(Stream bookContent, long bookId)
		{
			if (bookContent == null)
			{
				throw new ArgumentNullException(nameof(bookContent));
			}

			// Zero is accepted; only negative ids are rejected.
			if (bookId < 0)
			{
				throw new ArgumentOutOfRangeException(nameof(bookId));
			}

			if (!DoesBooksDirectoryExists())
			{
				_usbDevice.CreateDirectory(Type.BooksDirectory);
			}

			// The book is stored as the id plus .azw. Example: 42 becomes 42.azw, the numeric form
			// that DeleteBooksFromDevice parses back.
			string newFilePath = Path.Combine(Type.BooksDirectory, $"{bookId}.azw");

			// An existing file with that name is deleted first, so the new content fully replaces
			// it.
			if (_usbDevice.CheckFileExists(newFilePath))
			{
				_usbDevice.DeleteFile(newFilePath);
			}

			this.LogDebug($"Will copy book id={bookId} to device={Pid}, location={newFilePath}");
			_usbDevice.SaveFile(bookContent, newFilePath);
			this.LogDebug($"book id={bookId} copied to device={Pid}");
		}

		public Option<string> TryReadKindleIdFromFile()
		{
			this.LogDebug($"{nameof(TryReadKindleIdFromFile)}");

			string path = GetIdFilePath();

			// Without an id file this returns None and opens nothing.
			if (!_usbDevice.CheckFileExists(path))
			{
				return Option.None<string>();
			}

			string id = string.Empty;

			using (Stream stream = _usbDevice.OpenFile(path))
			using (StreamReader reader = new StreamReader(stream))
			{
				// The whole file content is the id. It is not trimmed, so any trailing whitespace
				// is validated too.
				id = reader.ReadToEnd();
			}

			this.LogDebug($"Found id in file, id={id}");

			// Content that fails KindleType.ValidateKindleId gives None, even though the file
			// exists.
			if (KindleType.ValidateKindleId(id))
			{
				return id.SomeNotNull();
			}

			this.LogDebug($"{id} is not a valid kindle id");
			return Option.None<string>();
		}

		public void SaveKindleIdToFile(string kindleId)
		{
			if (string.IsNullOrWhiteSpace(kindleId))
			{
				throw new ArgumentNullException(nameof(kindleId));
			}

			this.LogDebug($"{nameof(SaveKindleIdToFile)} id={kindleId} to the device={Pid}.");

			// The model (Type) is not known yet while the id is being asked for, so the folder that
			// DoesBooksDirectoryExists checks is created by name.
			if (!DoesBooksDirectoryExists())
			{
				_usbDevice.CreateDirectory(UsbConstants.KindleDocumentsDir);
			}

			string path = GetIdFilePath();

			// Any old id file is removed before saving, so only the new id is stored.
			if (_usbDevice.CheckFileExists(path))
			{
				_usbDevice.DeleteFile(path);
			}

			using MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(kindleId));
			// The id is written as UTF-8 bytes, which the StreamReader in TryReadKindleIdFromFile
			// reads back by default.
			_usbDevice.SaveFile(stream, path);
		}

		/// <summary>
		/// Both id methods go through this one path inside the documents folder.
		/// </summary>
		private static string GetIdFilePath()
		{
			return Path.Combine(UsbConstants.KindleDocumentsDir, UsbConstants.KindleIdFile);
		}

		#endregion 

		public override string ToString()
		{
			// This text identifies the device in the debug log lines of the public methods.
			return $"{Type} [{Pid}], is manual={IsSerialEnteredManually}";
		}

		/// <summary>
		/// Releases the underlying device. UsbHandler calls this on a mounted device when detection
		/// fails or the handler is disposed.
		/// </summary>
		public void Dispose()
		{
			_usbDevice.Dispose();
		}
	}
}
