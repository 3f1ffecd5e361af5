/*
 * Synchronizes a logged-in user's account, a local book cache and an attached device. SyncAsync
 * reads reading records from the device, opens a server session that carries them, stores the
 * progress in the database and returns the next step as a SyncFlowState. TransferBooks then
 * deletes and downloads the chosen books, taking over the session that SyncAsync left in
 * syncSession. Both wrap their work in InitializeCompletionSource and SignalSyncFinished, which
 * share one TaskCompletionSource so that WaitForSyncToEnd can await the run. Dispose only sets a
 * flag, and running loops and EnsureNotDisposed check it to stop early.
 */
using Ralmetra.Core.Comm.Data;
using Ralmetra.Core.Comm.Exceptions;
using Ralmetra.Core.Comm.Packets;
using Ralmetra.Core.Comm.Packets.Responses.Unlimited;
using Ralmetra.Kindle.Common.Db;
using Ralmetra.Kindle.Common.Events;
using Ralmetra.Kindle.Common.Exceptions;
using Ralmetra.Kindle.Common.Extensions;
using Ralmetra.Kindle.Common.Helpers;
using Ralmetra.Kindle.Common.Models;
using Ralmetra.Kindle.Common.Storage;
using Ralmetra.Kindle.Common.Sync;
using Ralmetra.Kindle.Resources;
using Ralmetra.Kindle.UsbCommon;
using Ralmetra.Kindle.Utils.Client.Extensions;
using Ralmetra.Core.Utils;
using Newtonsoft.Json;
using Optional;
using Optional.Unsafe;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Ralmetra.Kindle.Common
{
	public class SynchronizationFlow : IDisposable
	{

		private readonly IKindleDatabase db;
		private readonly ISyncManager sync;
		private readonly IBooksStorage store;
		private readonly IMobiTextLengthRetriever lengthRetriever;
		/// <summary>
		/// With a buffer of one, the latest progress event is replayed to each new subscriber, so a
		/// view that subscribes mid-download sees the current count at once.
		/// </summary>
		private readonly ISubject<SynchronizationEvent> _synchronizationStream =
			new ReplaySubject<SynchronizationEvent>(1);
		/// <summary>
		/// Minimum time between the first "preparing" response in a download pass and the retry
		/// pass over the postponed books.
		/// </summary>
		private readonly TimeSpan waitBeforeReloading = TimeSpan.FromSeconds(30);
		/// <summary>
		/// None while no run is active. Overlapping SyncAsync and TransferBooks calls share the
		/// value held here.
		/// </summary>
		private Option<TaskCompletionSource<bool>> _currentSyncCompletion = Option.None<TaskCompletionSource<bool>>();
		/// <summary>
		/// Opened by SyncAsync and taken over, then set to null, by DownloadContentAsync. It is
		/// null before the first sync and after each transfer.
		/// </summary>
		private ISyncSession syncSession;
		/// <summary>
		/// Caps re-logins after an invalid-signature error for one book. Attempts at retry 0 to 4
		/// can recurse, so a book gets at most six download attempts.
		/// </summary>
		private const int MaxBookDownloadRetries = 5;
		/// <summary>
		/// Set only by Dispose and read by the loops and EnsureNotDisposed. A run in progress is
		/// stopped at its next check, not at once.
		/// </summary>
		private bool isDisposed = false;

		#region public members

		public event Action OnSynchronizationStart;
		public event Action OnKindleSynchronizationStart;
		public event Action<SyncFlowState> OnSynchronizationFinished;
		public event Action<BookMeta, KindleDevice> OnBookContentDownloaded;
		public event Action<BookMeta, KindleDevice, Exception> OnBookContentDownloadFailed;

		/// <summary>
		/// Rebuilt on each sync from device records that matched a library book. A book with zero
		/// text length is added before that check, so it is still listed.
		/// </summary>
		public List<BookMeta> BooksOnDevice { get; private set; }

		internal IMountedDevice CurrentDevice { get; }

		/// <summary>
		/// Task of a TaskCompletionSource is never null, so this is true exactly while a source is
		/// held, from InitializeCompletionSource until SignalSyncFinished clears it.
		/// </summary>
		public bool IsSyncInProgress =>
			_currentSyncCompletion
				.Map(c => c.Task.SomeNotNull().HasValue)
				.ValueOr(false);

		/// <summary>
		/// CurrentDevice is assigned only in the constructor, so this value never changes for an
		/// instance.
		/// </summary>
		public bool IsAttached => CurrentDevice.SomeNotNull().HasValue;

		public IObservable<SynchronizationEvent> SynchronizationStream => _synchronizationStream.AsObservable();

		/// <summary>
		/// Returns at once when no run is active. Otherwise it waits on the shared task, which
		/// SignalSyncFinished completes with true.
		/// </summary>
		public async Task WaitForSyncToEnd()
		{
			await _currentSyncCompletion.MatchSomeAsync(c => c.Task);
		}

		public Task<Ralmetra.Core.Comm.Packets.Responses.Unlimited.Management.RecycleRequestOutcome> RecycleDeviceAsync(
			KindleDevice device)
		{
			return sync.RecycleDeviceAsync(device);
		}

		#endregion public members

		#region Synchronization

		/// <summary>
		/// Logs in with the stored credentials only to refresh user data, and maps each outcome to
		/// a state. It never returns None. The filtered ProtocolException catch comes first, so the
		/// later plain one sees only protocol-level failures. Non-transient exceptions are
		/// reported, and transient ones are only logged.
		/// </summary>
		private async Task<Option<SyncFlowState, string>> UpdateUserInfo()
		{
			try
			{
				await sync.LoginAsync(db.User.Login, db.User.Password);
				return Option.Some<SyncFlowState, string>(SyncFlowState.UserDataUpdated);
			}
			catch (ProtocolException e) when (e.InnerException != null && NetworkExceptionHelper.IsNetworkError(e.InnerException))
			{
				this.LogWarning($"network error on user data update: {e.Error}");
				return Option.Some<SyncFlowState, string>(SyncFlowState.NetworkError);
			}
			catch (WebException e)
			{
				this.LogWarning("web error on user data update", e);
				return Option.Some<SyncFlowState, string>(SyncFlowState.NetworkError);
			}
			catch (ProtocolException e)
			{
				this.LogWarning($"protocol error on user data update: {e.Error}");
				return Option.Some<SyncFlowState, string>(SyncFlowState.SyncError);
			}
			catch (Exception exception)
			{
				if (!exception.IsTransient())
				{
					this.LogReport(exception, "UpdateUserInfo exception");
				}
				else
				{
					this.LogWarning($"Transient error on user data update: {exception.Message}", exception);
				}
				return Option.Some<SyncFlowState, string>(SyncFlowState.SyncError);
			}
		}

		/// <summary>
		/// Returns None, carrying the server message, only when the session error code is neither
		/// NoError nor DailyActionLimit. The exits for a missing user or device come before
		/// InitializeCompletionSource, so they raise no start or finish events and leave waiters
		/// untouched.
		/// </summary>
		public async Task<Option<SyncFlowState, string>> SyncAsync()
		{
			this.LogTrace("Start SyncAsync");

			var user = db.User;
			if (user == null)
			{
				this.LogTrace("User is not logged in.");
				return Option.Some<SyncFlowState, string>(SyncFlowState.LoginRequired);
			}

			if (CurrentDevice == null)
			{
				this.LogTrace("Device is not connected, updating user info");
				return await UpdateUserInfo();
			}

			// A new user first gets a data refresh. If the state is still New, or anything else
			// outside the three listed states, the refresh result is returned and the device is
			// not synced.
			if (db.User.Unlimited.State == UnlimitedState.New)
			{
				this.LogTrace("New user");
				var userInfoResult = await UpdateUserInfo();
				if (db.User.Unlimited.State != UnlimitedState.Active
				    && db.User.Unlimited.State != UnlimitedState.Currentlyfor30Days
				    && db.User.Unlimited.State != UnlimitedState.InactiveOrDeactivated)
				{
					{
						this.LogTrace($"User state is {userInfoResult}");
						return userInfoResult;
					}
				}
			}

			// From here the finally always calls SignalSyncFinished, so every exit, early returns
			// included, releases waiters and raises OnSynchronizationFinished.
			InitializeCompletionSource();
			var state = SyncFlowState.Unknown;

			try
			{
				var loginData = new LoginData(user.Login, user.Password);
				ReadBookData[] stats = new ReadBookData[0];

				this.LogTrace("Collecting stats");
				stats = await CollectDeviceStats(CurrentDevice);

				// Dispose during the device read is caught here. SyncCanceledException is mapped
				// to Finished below.
				EnsureNotDisposed();

				// A session left from an earlier sync that was not transferred is closed before
				// the new one replaces it in the field.
				await syncSession.CloseSafelyAsync();

				this.LogTrace("Start synchronization");
				// The collected stats travel with this login, so the server gets the reading
				// progress in the same call that opens the session.
				syncSession = await sync.LoginAsync(loginData, CurrentDevice, stats);
				EnsureNotDisposed();

				// Check API response 
				if (syncSession.Session.RawData.ErrorCode != UnlimitedError.NoError)
				{
					this.LogError($"Sync error code - {syncSession.Session.RawData.ErrorCode}");
					//Max number of devices returned in Unlimited.CheckLogin method.
					if (syncSession.Session.RawData.ErrorCode == UnlimitedError.DailyActionLimit)
					{
						return Option.Some<SyncFlowState, string>(SyncFlowState.UnlDeviceLimitReached);
					}
					return Option.None<SyncFlowState, string>(syncSession.Session.RawData.ServerMessage);
				}

				// An expired or time-banned subscription stops after the login. Progress is not
				// written to the database and no book selection is offered.
				if (db.User.Unlimited.SecondsTillExpiration <= 0
				    || db.User.Unlimited.State == UnlimitedState.BanToTime)
				{
					state = SyncFlowState.UserDataUpdated;
					return state.Some<SyncFlowState, string>();
				}

				this.LogTrace("Updating progress");
				// Local progress is updated only after the server accepted the session. The next
				// CollectDeviceStats compares against these stored points, so the same progress is
				// not sent twice.
				await UpdateDbBooksProgress(stats);
				EnsureNotDisposed();

				// Tells the caller to pick books and call TransferBooks, which reuses the
				// syncSession opened above.
				state = SyncFlowState.BookSelectionRequired;
				return state.Some<SyncFlowState, string>();
			}
			catch (ProtocolException e) when (e.InnerException != null && NetworkExceptionHelper.IsNetworkError(e.InnerException))
			{
				this.LogWarning($"network error while synchronization: {e.Error}");
				state = SyncFlowState.NetworkError;
				return state.Some<SyncFlowState, string>();
			}
			catch (SocketException see)
			{
				this.LogWarning($"socket error while synchronization: {see}");
				return Option.Some<SyncFlowState, string>(SyncFlowState.NetworkError);
			}
			catch (SyncCanceledException)
			{
				this.LogTrace("Sync was cancelled");
				return Option.Some<SyncFlowState, string>(SyncFlowState.Finished);
			}
			catch (IOException e)
			{
				this.LogError($"IO exception: {e.Message}", e);
				return Option.Some<SyncFlowState, string>(SyncFlowState.IOError);
			}
			catch (Exception e)
			{
				this.LogError($"Error while synchronization: {e.Message}", e);
				return Option.Some<SyncFlowState, string>(SyncFlowState.SyncError);
			}
			finally
			{
				SignalSyncFinished(state);
			}
		}

		/// <summary>
		/// Called before the try of SyncAsync and TransferBooks, so each call is paired with the
		/// SignalSyncFinished in their finally. OnSynchronizationStart fires on every call,
		/// including one that joins a running source.
		/// </summary>
		private void InitializeCompletionSource()
		{
			this.LogTrace($"{nameof(InitializeCompletionSource)} started");

			// A sync or transfer started while another runs shares its completion source, so
			// callers already waiting for it are released when the runs end.
			if (_currentSyncCompletion.HasValue)
			{
				this.LogWarning("previous sync is already running");
			}
			else
			{
				_currentSyncCompletion = new TaskCompletionSource<bool>().Some();
			}

			OnSynchronizationStart?.Invoke();

			this.LogTrace($"{nameof(InitializeCompletionSource)} finished");
		}

		/// <summary>
		/// Dispose clears only the start events. The other events are detached here after a
		/// disposal, once the last finished notification has been sent.
		/// </summary>
		private void SignalSyncFinished(SyncFlowState state)
		{
			this.LogTrace($"{nameof(SignalSyncFinished)} started");

			// The result is set before the field is cleared, so WaitForSyncToEnd callers are
			// released. Runs sharing the source may end together, so only the first sets it.
			_currentSyncCompletion.MatchSome(c => c.TrySetResult(true));
			_currentSyncCompletion = Option.None<TaskCompletionSource<bool>>();

			OnSynchronizationFinished?.Invoke(state);
			DomainEvents.SyncFinished.Publish();

			if (isDisposed)
			{
				OnSynchronizationFinished = null;
				OnBookContentDownloadFailed = null;
				OnBookContentDownloaded = null;
			}

			this.LogTrace($"{nameof(SignalSyncFinished)} finished");
		}

		/// <summary>
		/// For each device record, finds the library book, picks the text length for the device
		/// format (KF8 when supported and known, else MOBI6), turns reading points into percentages
		/// and keeps only progress that moved forward. For example, with a last known 20 percent
		/// and a furthest 25 the record is sent; with 25 and 25 it is skipped.
		/// </summary>
		private async Task<ReadBookData[]> CollectDeviceStats(IMountedDevice kindle)
		{
			BooksOnDevice = new List<BookMeta>();
			var deviceStats = await kindle.CollectReadingStats();
			var result = new List<ReadBookData>(deviceStats.Length);
			foreach (var readLocation in deviceStats)
			{
				// Dispose returns the records gathered so far instead of throwing. SyncAsync's
				// next EnsureNotDisposed then cancels the sync.
				if (isDisposed)
				{
					this.LogTrace("Sync flow is disposed, cancelling CollectDeviceStats");
					return result.ToArray();
				}

				var bookMeta = MatchWithBook(readLocation);
				if (bookMeta == null)
				{
					this.LogWarning("failed to find match for read book " + readLocation.EbookFileName);
					continue;
				}

				BooksOnDevice.Add(bookMeta);

				var mobiLength = kindle.Type.SupportsKf8
					? bookMeta.Kf8TextLength ?? bookMeta.Mobi6TextLength
					: bookMeta.Mobi6TextLength;

				// With no text length no percentage can be formed, so no stats are sent for this
				// book.
				if (mobiLength == 0)
				{
					this.LogWarning(
						$"mobi length of EbookFileName={readLocation.EbookFileName}, MetaFileName={readLocation.MetaFileName}, RalmetraBookId={readLocation.RalmetraBookId} is equals 0");
					continue;
				}

				var furthestReadingPercent = readLocation.FurthestReadingPoint.AsPercentOf(mobiLength);
				int? lastReadingPercent = null;

				if (bookMeta.LastKnownReadingPoint.HasValue)
				{
					lastReadingPercent = bookMeta.LastKnownReadingPoint.Value.AsPercentOf(mobiLength);
				}

				// A furthest point of 0 means the book was not read, so nothing is sent.
				if (readLocation.FurthestReadingPoint > 0)
				{
					//Upload only if change. Server does not accept case without change
					if (lastReadingPercent == null ||
						(lastReadingPercent != null && lastReadingPercent.Value < furthestReadingPercent))
					{
						// A failure while building one record is logged and skips only that book.
						try
						{
							var readData = new ReadBookData(
								bookMeta.Id
								, furthestReadingPercent
								//Server expects WordCount!=0, if WordCount==0, App will ask once more time.
								, bookMeta.WordCount
								, readLocation.FurthestReadingPoint
								, lastReadingPercent);
							this.LogDebug($"found read data: {readData}");
							result.Add(readData);
						}
						catch (Exception ex)
						{
							this.LogError("Error collecting stats", ex);
						}
					}
				}
			}
			return result.ToArray();
		}

		/// <summary>
		/// Records without an id are never matched. SingleOrDefault throws if the library holds two
		/// books with the same id, and that ends the whole stats collection.
		/// </summary>
		private BookMeta MatchWithBook(Ralmetra.Kindle.UsbCommon.ReadLocation location)
		{
			if (!location.RalmetraBookId.HasValue)
			{
				return null;
			}
			return db.User.AllBooks.SingleOrDefault(b => b.Id == location.RalmetraBookId.Value);
		}

		#endregion Synchronization

		#region TransferBooks

		/// <summary>
		/// Deletes first, then downloads, under one completion source. The state is Finished
		/// whenever both steps return. Failures for single books are reported by
		/// DownloadContentAsync through OnBookContentDownloadFailed and do not change this state.
		/// </summary>
		public async Task TransferBooks(IEnumerable<BookMeta> booksToDelete, IEnumerable<BookMeta> booksToLoad)
		{
			if (booksToDelete == null)
				throw new ArgumentNullException(nameof(booksToDelete));
			if (booksToLoad == null)
				throw new ArgumentNullException(nameof(booksToLoad));

			var state = SyncFlowState.Unknown;
			InitializeCompletionSource();

			try
			{
				await DeleteContent(booksToDelete.ToList());
				await DownloadContentAsync(booksToLoad.ToList());
				state = SyncFlowState.Finished;
			}
			catch (ProtocolException e) when (e.InnerException != null && NetworkExceptionHelper.IsNetworkError(e.InnerException))
			{
				this.LogWarning($"network error on download selected books: {e.Error}");
				state = SyncFlowState.NetworkError;
			}
			catch (Exception exception)
			{
				this.LogReport(exception, "TransferBooks exception");
				state = SyncFlowState.SyncError;
			}
			finally
			{
				SignalSyncFinished(state);
			}
		}

		/// <summary>
		/// Only the ids are passed to the device, and the whole list goes in one call.
		/// </summary>
		private async Task DeleteContent(IList<BookMeta> books)
		{
			this.LogDebug($"DeleteContent books=[{string.Join(",", books)}]");
			var booksIds = books.Select(x => x.Id);
			await CurrentDevice.DeleteBooksFromDevice(booksIds);
		}

		/// <summary>
		/// Makes two passes. The first tries every book and puts aside those the server is still
		/// preparing. The second retries those once after a wait. For example, if the first
		/// postponement happens and the pass ends 12 s later, the code waits a further 18 s before
		/// the second pass.
		/// </summary>
		private async Task DownloadContentAsync(IList<BookMeta> books)
		{
			this.LogDebug($"Books to be downloaded : {books.Count}");
			if (AppConstants.EnableDebugLog)
			{
				this.LogDebug(JsonConvert.SerializeObject(books.Select(b => $"{b.Id} - {b.Title}").ToArray()
					, Formatting.Indented) ?? "");
			}

			// The session from SyncAsync is taken over when there is one, and a new login is made
			// only when it is null. This session is closed in finally either way, so the field is
			// cleared and a later transfer does not reuse the closed session.
			ISyncSession booksDownloadSession = syncSession;
			// Cleared before the try, so a SyncAsync run that starts during the transfer does not
			// close this session.
			syncSession = null;

			try
			{
				OnKindleSynchronizationStart?.Invoke();

				var loginData = new LoginData(db.User.Login, db.User.Password);
				if (booksDownloadSession == null)
				{
					booksDownloadSession = await sync.LoginAsync(loginData, CurrentDevice);
				}

				var kindleDevice = booksDownloadSession.Session.Device;

				var tryDownloadLaterBooks = new List<BookMeta>();
				var timerAfterPreparingError = new Stopwatch();

				foreach (var (book, index) in books.WithIndex())
				{
					// Leaving through return still runs the finally below, which emits Finished
					// and closes the session.
					if (isDisposed)
					{
						this.LogTrace("Sync flow is disposed, cancelling DownloadContentAsync");
						return;
					}

					this.LogTrace($"Processing book id={book.Id}");

					try
					{
						// Counts the books left, including the current one. For three books the
						// events are 3/3, 2/3, then 1/3.
						_synchronizationStream.OnNext(SynchronizationEvent.InProgress(books.Count - index, books.Count));
						await DownloadAndCopyBookToKindle(booksDownloadSession, book, kindleDevice);
					}
					catch (TryDownloadLaterException)
					{
						tryDownloadLaterBooks.Add(book);
						// Start on a running Stopwatch has no effect, so the wait is measured from
						// the first postponed book.
						timerAfterPreparingError.Start();
						this.LogWarning(
							$"Book {book.Title}, id={book.Id} is prepared. Waiting before trying to download it again.");
					}
					catch (KindleDisconnectedException)
					{
						this.LogWarning("Kindle disconnected, stop downloads");
						return;
					}
					catch (Exception exception)
					{
						this.LogError($"{nameof(DownloadContentAsync)} id={book.Id}");
						this.LogReport(exception, $"DownloadContentAsync exception");

						OnBookContentDownloadFailed?.Invoke(book, kindleDevice, exception);
					}
				}

				if (tryDownloadLaterBooks.Any() == true)
				{
					this.LogTrace(
						$"Trying to download again {tryDownloadLaterBooks.Count} books - {string.Join(", ", tryDownloadLaterBooks)}");

					var elapsed = timerAfterPreparingError.Elapsed;
					if (elapsed < waitBeforeReloading)
					{
						await Task.Delay(waitBeforeReloading - elapsed);
					}

					foreach (var (book, index) in tryDownloadLaterBooks.WithIndex())
					{
						this.LogTrace($"Processing again book id={book.Id}");

						try
						{
							_synchronizationStream.OnNext(
								SynchronizationEvent.InProgress(tryDownloadLaterBooks.Count - index,
									tryDownloadLaterBooks.Count));
							await DownloadAndCopyBookToKindle(booksDownloadSession, book, kindleDevice);
						}
						catch (KindleDisconnectedException)
						{
							this.LogWarning("Kindle disconnected, stop downloads");
							return;
						}
						catch (TryDownloadLaterException e)
						{
							// In the second pass a book still being prepared is not retried again.
							// It is only marked and reported.
							HandleTryDownloadLaterException(book, e, kindleDevice);
						}
						catch (Exception exception)
						{
							this.LogError($"{nameof(DownloadContentAsync)} id={book.Id}");
							this.LogReport(exception, $"DownloadContentAsync exception");

							OnBookContentDownloadFailed?.Invoke(book, kindleDevice, exception);
						}
					}
				}
			}
			catch (SyncCanceledException)
			{
			}
			catch (TaskCanceledException)
			{
				//we don't care about this at this point, as we will not read from UI anyway
			}
			finally
			{
				// Runs on every exit, including disconnection, disposal and login failure, so the
				// replayed last event does not stay at InProgress.
				_synchronizationStream.OnNext(SynchronizationEvent.Finished());
				await booksDownloadSession.CloseSafelyAsync();
			}
		}

		/// <summary>
		/// Raises the failure event only the first time a book moves to InPreparing, so one book
		/// does not show repeated errors.
		/// </summary>
		private void HandleTryDownloadLaterException(BookMeta book, TryDownloadLaterException e,
			KindleDevice kindleDevice)
		{
			this.LogError($"{nameof(HandleTryDownloadLaterException)} id={book.Id}");
			this.LogReport(e, $"{nameof(HandleTryDownloadLaterException)} exception");
			//We are trying to download this book second time, so standard display for waiting state.
			if (book.DeviceStatus == DeviceBookStatus.InPreparing)
			{
				return;
			}

			book.DeviceStatus = DeviceBookStatus.InPreparing;
			OnBookContentDownloadFailed?.Invoke(book, kindleDevice, e);
		}

		/// <summary>
		/// If the cache cannot be made valid, the cached file is removed and a generic exception is
		/// thrown for the caller to report. Cancellation, disconnection and TaskCanceledException
		/// are caught here, so the caller's loop moves on. After Dispose, the loop's own isDisposed
		/// check ends it.
		/// </summary>
		private async Task DownloadAndCopyBookToKindle(ISyncSession booksDownloadSession, BookMeta book,
			KindleDevice kindleDevice)
		{
			try
			{
				if (!await EnsureInLocalCacheAsync(booksDownloadSession, book, kindleDevice))
				{
					this.LogWarning($"will erase book id={book.Id} content from local drive");
					await store.RemoveBookAsync(book.Id, kindleDevice);
					throw new Exception("There was a problem with downloading the book content. Try again later");
				}

				EnsureNotDisposed();

				// The copy always reads from the local store and never from the network stream, so
				// fresh and cached books follow the same path.
				using (var bookContent = await store.OpenBookAsync(book.Id, kindleDevice))
				{
					CurrentDevice.CopyToKindle(bookContent, book.Id);
				}

				OnBookContentDownloaded?.Invoke(book, kindleDevice);
				EnsureNotDisposed();
			}
			catch (IOException e)
			{
				// A full disk reaches the caller rewrapped with a user-facing message; any other
				// IOException reaches it as it is. Either way the caller raises
				// OnBookContentDownloadFailed for the book.
				if (e.HResult == -2147024857 || e.HResult == -2147024784 || e.Message.Contains("Disk full") ||
					e.Message.Contains("Brak miejsca")) //-2147024857 => EFS File System, -2147024784 => EEK NTFS
				{
					throw new Exception(TextResources.DiskIsFull, e);
				}

				throw;
			}
			catch (SyncCanceledException)
			{
				//That's ok
			}
			catch (KindleDisconnectedException)
			{
				// That's ok
			}
			catch (TaskCanceledException)
			{
				//That's ok here, this.LogReport in calling method
			}
		}

		#endregion TransferBooks

		#region Private methods

		/// <summary>
		/// The cache is used only when TotalSize is known and equals the stored size. For example,
		/// TotalSize 1048576 with 1048576 stored needs no network and only checks text length. A
		/// missing file or a size mismatch leads to a fresh download.
		/// </summary>
		private async Task<bool> EnsureInLocalCacheAsync(ISyncSession booksDownloadSession, BookMeta book,
			KindleDevice kindleDevice)
		{
			if (book.TotalSize != null &&
				store.ContentIsStored(book.Id, kindleDevice) is long size &&
				book.TotalSize == size)
			{
				this.LogTrace($"book id={book.Id} is already downloaded in local cache for device {kindleDevice}");
				return await EnsureTextLengthIsKnown(book, kindleDevice);
			}

			return await RenewableBookDownloadAsync(booksDownloadSession, book);
		}

		/// <summary>
		/// On an invalid-signature error it logs in again and recurses, up to five times. A
		/// "preparing" error becomes TryDownloadLaterException. Other protocol errors propagate,
		/// and so does the first failure of any other kind. A non-protocol failure during a retry
		/// rethrows the signature error that started that retry, not the later error.
		/// </summary>
		private async Task<bool> RenewableBookDownloadAsync(ISyncSession booksDownloadSession, BookMeta book,
			Exception originalError = null, int currentRetry = 0)
		{
			try
			{
				return await TryDownloadBookAsync(booksDownloadSession, book);
			}
			catch (ProtocolException e) when (ShouldRetry(e)
			&& currentRetry < MaxBookDownloadRetries)
			{
				// The new session is used only inside this recursion. Later books keep the
				// caller's session.
				booksDownloadSession = await sync.LoginAsync(new LoginData(db.User.Login, db.User.Password),
					CurrentDevice);
				return await RenewableBookDownloadAsync(booksDownloadSession, book,
					e, currentRetry + 1);
			}
			catch (ProtocolException e) when (ShouldTryLater(e))
			{
				throw new TryDownloadLaterException(e);
			}
			catch (ProtocolException)
			{
				throw;
			}
			catch when (currentRetry == 0)
			{
				//Earlier let error pass to Crash page and Report Service, if in fact we have all needed data.
				this.LogTrace($"error while downloading content of book id={book.Id}");
				throw;
			}
			catch (Exception)
			{
				//It we have retried earlier, this is no a main exception, in this case bubble up the root one
				this.LogTrace($"error while downloading content of book id={book.Id}");
				if (originalError != null)
				{
					throw originalError;
				}

				throw;
			}
		}

		private bool ShouldRetry(Exception ex)
		{
			// Takes any exception. Only a ProtocolException with the invalid-signature code leads
			// to a retry.
			if (!(ex is ProtocolException protocolException))
			{
				return false;
			}

			return protocolException.Error == Ralmetra.Core.Comm.Enums.Errors.ERR_INVALID_REQ_SIGNATURE;
		}

		private bool ShouldTryLater(Exception ex)
		{
			// Only the purchased-item-preparing code qualifies, and it turns the error into a
			// later retry.
			if (!(ex is ProtocolException protocolException))
			{
				return false;
			}

			return protocolException.Error == Ralmetra.Core.Comm.Enums.Errors.ERR_PURCHASED_ITEM_PREPARING;
		}

		/// <summary>
		/// When TotalSize is unknown or differs from the stream length, an old cached copy is
		/// removed, and only when a size was already known. The new size is then saved before the
		/// content is stored. For example, TotalSize 900 and a 1000-byte stream remove the cache,
		/// save 1000, then store.
		/// </summary>
		private async Task<bool> TryDownloadBookAsync(ISyncSession booksDownloadSession, BookMeta book)
		{
			EnsureNotDisposed();

			try
			{
				using (Stream bookContent = await booksDownloadSession.GetContentStreamAsync(book.ToPublicationId()))
				{
					//to remember, that the content size has been computed to be reported in statistic report
					book.WasDownloaded = true;
					this.LogDebug($"total mobi size for book id={book.Id}: {bookContent.Length}B");
					if (book.TotalSize == null || book.TotalSize != bookContent.Length)
					{
						if (book.TotalSize != null)
						{
							this.LogWarning($"total book size changed for book id={book.Id} " +
											$"from {book.TotalSize}B to {bookContent.Length}B");
							await store.RemoveBookAsync(book.Id, booksDownloadSession.Session.Device);
						}

						book.TotalSize = bookContent.Length;
						await db.SaveAsync();
						this.LogDebug($"stored size for book id={book.Id}");
					}

					await store.StoreBookContentAsync(book.Id, booksDownloadSession.Session.Device, bookContent);
				}

				// Text length is read back from the stored copy, so a failed parse also makes the
				// caller drop the cache.
				return await EnsureTextLengthIsKnown(book, booksDownloadSession.Session.Device);
			}
			catch (ProtocolException e) when (e.Error == Ralmetra.Core.Comm.Enums.Errors.ERR_PURCHASED_ITEM_PREPARING)
			{
				//to remember, that we had a try to download the book, but it has not been prepared yet
				book.WasDownloaded = true;
				throw;
			}
		}

		/// <summary>
		/// Parsing is done once per book, because the flag is saved with the lengths. A failure
		/// returns false instead of throwing, and DownloadAndCopyBookToKindle then deletes the
		/// cached file and fails the book.
		/// </summary>
		private async Task<bool> EnsureTextLengthIsKnown(BookMeta meta, KindleDevice device)
		{
			if (meta.TextLengthDetected)
			{
				return true;
			}

			try
			{
				this.LogDebug($"retrieving text length from book id={meta.Id}");

				using (var mobiStream = await store.OpenBookAsync(meta.Id, device))
				{
					var length = await lengthRetriever.GetTextLengthAsync(mobiStream);
					this.LogDebug($"book {meta.Id} text length: {length}");
					meta.Mobi6TextLength = length.Mobi6TextLength;
					meta.Kf8TextLength = length.Kf8TextLength;
					meta.TextLengthDetected = true;
					await db.SaveAsync();
					return true;
				}
			}
			catch (Exception ex)
			{
				this.LogError($"failed to retrieve text length from book id={meta.Id}: {ex.Message}", ex);
				return false;
			}
		}

		/// <summary>
		/// Stores the raw furthest point, not the percentage. CollectDeviceStats turns it back into
		/// a percent on the next sync. Saves once after the loop, even when stats is empty.
		/// </summary>
		private async Task UpdateDbBooksProgress(ReadBookData[] stats)
		{
			foreach (var readLocation in stats)
			{
				var meta = db.User.AllBooks.SingleOrDefault(b => b.Id == readLocation.BookId);
				if (meta != null)
				{
					this.LogDebug($"updating book id={meta.Id} progress to {readLocation.FurthestPoint}");
					meta.LastKnownReadingPoint = readLocation.FurthestPoint;
				}
			}

			await db.SaveAsync();
		}

		/// <summary>
		/// Self explanatory: in case of any synchronization stream disposal, stop current operation
		/// in a safe way (close streaming session)
		/// </summary>
		private void EnsureNotDisposed([CallerMemberName] string caller = null)
		{
			// CallerMemberName fills in the calling method's name, so the log shows where
			// cancellation took effect.
			this.LogTrace("EnsureNotDisposed " + caller);
			if (isDisposed)
			{
				this.LogTrace("synchronization canceled during call to " + caller);
				throw new SyncCanceledException();
			}
		}

		#endregion Private methods

		#region IDisposable

		/// <summary>
		/// Does not close syncSession or wait for running work. Work in progress stops at its next
		/// isDisposed check, and SignalSyncFinished detaches the remaining events.
		/// </summary>
		public void Dispose()
		{
			this.LogTrace("Disposing sync flow started");
			isDisposed = true;
			OnSynchronizationStart = null;
			OnKindleSynchronizationStart = null;
			this.LogTrace("Disposing sync flow finished");
		}

		#endregion IDisposable

		/// <summary>
		/// BooksOnDevice starts empty and is filled only by the first SyncAsync that reaches the
		/// device.
		/// </summary>
		internal SynchronizationFlow(IKindleDatabase db,
			ISyncManager sync,
			IBooksStorage store,
			IMobiTextLengthRetriever lengthRetriever,
			IMountedDevice currentDevice)
		{
			this.db = db;
			this.sync = sync;
			this.store = store;
			this.lengthRetriever = lengthRetriever;
			CurrentDevice = currentDevice;
			BooksOnDevice = new List<BookMeta>();
		}
	}
}
