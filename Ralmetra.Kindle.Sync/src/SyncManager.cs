/*
 * Signs a user in through the resolver and core servers, registers a mounted Kindle, and runs a
 * device login. The device login reports reading progress, removes revoked books, fetches new
 * books, syncs the trash and pushes license expiry to the device and to storage. Each
 * core-connection call in the class goes through PerformConnectionAction, which runs one action at
 * a time on a single semaphore. Account and device state lives in IKindleDatabase and is saved
 * after changes. Events tell listeners about new devices, unlimited-state updates, received book
 * metadata and revoked books.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Ralmetra.Api.Auth.Client;
using Ralmetra.Api.Auth.Model.Models;
using Ralmetra.Core.Comm;
using Ralmetra.Core.Comm.Client;
using Ralmetra.Core.Comm.Client.Http.Security;
using Ralmetra.Core.Comm.Data;
using Ralmetra.Core.Comm.Exceptions;
using Ralmetra.Core.Comm.Http;
using Ralmetra.Core.Comm.Http.Unlimited;
using Ralmetra.Core.Comm.Packets;
using Ralmetra.Core.Comm.Packets.Requests;
using Ralmetra.Core.Comm.Packets.Requests.Stats;
using Ralmetra.Core.Comm.Packets.Responses;
using Ralmetra.Core.Comm.Packets.Responses.Unlimited;
using Ralmetra.Core.Comm.Packets.Responses.Unlimited.Management;
using Ralmetra.Core.Comm.Unlimited;
using Ralmetra.Core.Utils;
using Ralmetra.Kindle.Common;
using Ralmetra.Kindle.Common.Data;
using Ralmetra.Kindle.Common.Db;
using Ralmetra.Kindle.Common.Download;
using Ralmetra.Kindle.Common.Exceptions;
using Ralmetra.Kindle.Common.Models;
using Ralmetra.Kindle.Common.Storage;
using Ralmetra.Kindle.Common.Sync;
using Ralmetra.Kindle.Resources;
using Ralmetra.Kindle.Sync.Extensions;
using Ralmetra.Kindle.UsbCommon;
using Ralmetra.Kindle.Utils.Client.Extensions;
using Optional;

namespace Ralmetra.Kindle.Sync
{
	public class SyncManager : ISyncManager
	{
		private readonly IBooksStorage _storage;
		private readonly IKindleDatabase _db;
		private readonly IDbSecurity _security;
		private readonly Platform _platform;
		private readonly IConnectionFactory _connectionFactory;
		private readonly IConnectionSettings _connectionSettings;
		private readonly ICountryService _countryService;

		private readonly ICoverDownloadService _coverDownloadService;
		/// <summary>
		/// Count of one, so connection actions run one at a time; it is internal, so other code in
		/// the assembly can share the same lock.
		/// </summary>
		internal readonly SemaphoreSlim SyncSemaphore = new SemaphoreSlim(1, 1);

		public SyncManager(IBooksStorage storage, IKindleDatabase db, IDbSecurity security, Platform platform,
			IConnectionFactory connectionFactory, IConnectionSettings connectionSettings, ICountryService countryService
			, ICoverDownloadService coverDownloadService)
		{
			_storage = storage ?? throw new ArgumentNullException(nameof(storage));
			_db = db ?? throw new ArgumentNullException(nameof(db));
			_security = security ?? throw new ArgumentNullException(nameof(security));
			_platform = platform;
			_connectionFactory = connectionFactory ?? throw new ArgumentNullException(nameof(connectionFactory));
			_connectionSettings = connectionSettings ?? throw new ArgumentNullException(nameof(connectionSettings));
			_countryService = countryService ?? throw new ArgumentNullException(nameof(countryService));
			_coverDownloadService = coverDownloadService ?? throw new ArgumentNullException(nameof(coverDownloadService));
		}

		/// <summary>
		/// Sends login, password and device code as UTF-8 bytes under the semaphore. It builds a
		/// RegisteredKindle from the server's device id and adds a record starting at sequence
		/// number 0. It saves before raising OnNewDeviceRegistered, so listeners see the stored
		/// device.
		/// </summary>
		private async Task<KindleDevice> Activate(ICoreConnection connection, LoginData login, IMountedDevice connectedDevice)
		{
			var devCode = DeviceCode(connectedDevice.Pid);
			this.LogDebug($"activation code: {devCode}");
			var resp = await PerformConnectionAction(() => connection.Async(c => c.ActivateDevice(Encoding.UTF8.GetBytes(login.Login), Encoding.UTF8.GetBytes(login.Password), Encoding.UTF8.GetBytes(devCode))));
			var kindle = new RegisteredKindle(connectedDevice.Pid, resp.DeviceId, login);
			var device = new KindleDevice
			{
				DeviceId = kindle.Id,
				Serial = kindle.SerialNumber,
				LastSynchronizationDate = DateTime.Now,
				LocalRegistrationDate = DateTime.Now,
				SequenceNumber = 0
			};
			_db.User.AddDevice(device);

			await _db.SaveAsync();

			OnNewDeviceRegistered?.Invoke(kindle);
			return device;
		}

		/// <summary>
		/// Uses the same activation call as Activate, but keeps the server's sequence number and
		/// the mounted pid as serial. It replaces the existing record instead of adding one and
		/// raises no event.
		/// </summary>
		private async Task<KindleDevice> Reactivate(ICoreConnection connection, LoginData login, IMountedDevice connectedDevice)
		{
			var devCode = DeviceCode(connectedDevice.Pid);
			this.LogDebug($"Reactivation code: {devCode}");
			var resp = await PerformConnectionAction(() => connection.Async(c => c.ActivateDevice(Encoding.UTF8.GetBytes(login.Login), Encoding.UTF8.GetBytes(login.Password), Encoding.UTF8.GetBytes(devCode))));
			var device = new KindleDevice
			{
				DeviceId = resp.DeviceId,
				Serial = connectedDevice.Pid,
				LastSynchronizationDate = DateTime.Now,
				LocalRegistrationDate = DateTime.Now,
				SequenceNumber = resp.SequenceNumber
			};
			_db.User.ReplaceDevice(device);
			await _db.SaveAsync();
			return device;
		}

		/// <summary>
		/// Uses a catalogue connection and the stored user's credentials rather than the core
		/// connection, so it does not take the semaphore.
		/// </summary>
		async Task<RecycleRequestOutcome> ISyncManager.RecycleDeviceAsync(KindleDevice device)
		{
			var request = new RecycleDeviceReq(_connectionSettings.CatalogueServiceUrl)
			{
				DeviceId = device.DeviceId, Password = _db.User.Password, UserName = _db.User.Login
			};
			var connection = _connectionFactory.CreateCatalogue();
			var response = await connection.SendAsync<RecycleResponse>(request);
			return response.Status;
		}

		async Task<Ralmetra.Kindle.Common.Db.Unlimited> ISyncManager.SignInAsync(string login, string password)
		{
			// A null resolver response becomes an empty option and throws
			// EmptyResolverResponseException. Otherwise ChangeCountry runs before the core login,
			// so the server config and certificate name are set first.
			var response = (await _connectionFactory.CreateResolver().ResolveUser(login, password)).SomeNotNull();
			response.Match(ChangeCountry, () => { throw new EmptyResolverResponseException(); });
			using (var connection = _connectionFactory.CreateCore())
			{
				return await CheckLoginAsync(connection, login, password);
			}
		}

		/// <summary>
		/// An unknown ISO code throws IncorrectCountryConfigException before any state changes. A
		/// known code sets the certificate name, saves the server config, and switches the UI and
		/// database country, in that order.
		/// </summary>
		private void ChangeCountry(ResolverResponse response)
		{
			var isoCode = CountryConvert.FromIsoCode(response.CountryIsoCode);
			isoCode.Match(country =>
				{
					SslCoreWrapper.CertificateServerName = response.BaseAddress;
					_db.SaveServerConfig(response.ToServerConfig());
					_countryService.ChangeUiToCountry(country);
					_db.ChangeCountry(country);
				},
				() => { throw new IncorrectCountryConfigException(); });
		}

		async Task<Ralmetra.Kindle.Common.Db.Unlimited> ISyncManager.LoginAsync(string login, string password)
		{
			using (var connection = _connectionFactory.CreateCore())
			{
				return await CheckLoginAsync(connection, login, password);
			}
		}

		/// <summary>
		/// Returns null instead of throwing when no user is stored or the check fails. Protocol and
		/// transient errors are only warned about, and other errors are reported.
		/// </summary>
		async Task<Ralmetra.Kindle.Common.Db.Unlimited> ISyncManager.TryUpdateUnlimitedInfo()
		{
			try
			{
				if (_db?.User != null)
				{
					using (var connection = _connectionFactory.CreateCore())
					{
						return await CheckLoginAsync(connection, _db.User.Login, _db.User.Password);
					}
				}

				return null;
			}
			catch (ProtocolException pe)
			{
				this.LogWarning($"TryUpdateUnlimitedInfo failed with protocol error: {pe.Error}");
				return null;
			}
			catch (Exception e)
			{
				if (!e.IsTransient())
				{
					this.LogReport(e, "TryUpdateUnlimitedInfo exception");
				}
				else
				{
					this.LogWarning("Transient error on TryUpdateUnlimitedInfo: " + e.Message, e);
				}

				return null;
			}
		}

		/// <summary>
		/// Release sits in finally, so a failing action still frees the lock. The semaphore is not
		/// reentrant, so an action passed here must not call PerformConnectionAction itself, or it
		/// waits forever.
		/// </summary>
		internal async Task<T> PerformConnectionAction<T>(Func<Task<T>> action)
		{
			await SyncSemaphore.WaitAsync();
			try
			{
				return await action();
			}
			finally
			{
				SyncSemaphore.Release();
			}
		}

		internal async Task PerformConnectionAction(Func<Task> action)
		{
			await SyncSemaphore.WaitAsync();
			try
			{
				await action();
			}
			finally
			{
				SyncSemaphore.Release();
			}
		}

		/// <summary>
		/// The whole request and update run inside one semaphore hold. If no user is stored, the
		/// default stores these credentials, but only after CheckLogin returns without throwing.
		/// Passing false instead returns null and applies nothing.
		/// </summary>
		private async Task<Ralmetra.Kindle.Common.Db.Unlimited> CheckLoginAsync(ICoreConnection connection, string login, string password, bool isClearUserIfLoginFailed = true)
		{
			return await PerformConnectionAction(async () =>
			{
				var req = new LoginWithoutDeviceRequest
				{
					User = login,
					Password = password
				};
				var resp = await connection.Async(c => c.CheckLogin(req));
				if (_db.User == null)
				{
					if (isClearUserIfLoginFailed)
					{
						_db.SetUser(login, password);
					}
					else
					{
						return null;
					}
				}

				await _db.ProcessUnlimitedUpdateAsync(_security, resp);
				OnUnlimitedStateUpdate?.Invoke(resp);
				return _db.User.Unlimited;
			});
		}

		async Task<ISyncSession> ISyncManager.LoginAsync(LoginData login, IMountedDevice connectedDevice, ReadBookData[] readBooks)
		{
			if (login == null)
			{
				throw new ArgumentNullException(nameof(login));
			}

			if (connectedDevice == null)
			{
				throw new ArgumentNullException(nameof(connectedDevice));
			}

			var connection = _connectionFactory.CreateCore();
			try
			{
				// The server login check runs only when no user is stored; otherwise the stored
				// account is used as is.
				if (_db.User == null)
				{
					await CheckLoginAsync(connection, login.Login, login.Password);
				}

				var device = _db.User.Devices.FirstOrDefault(d => d.Serial == connectedDevice.Pid);
				if (device == null)
				{
					this.LogDebug($"activating new device {connectedDevice}");
					device = await Activate(connection, login, connectedDevice);
					this.LogDebug($"registered new device id={device.DeviceId}");
				}
				else if (device.LastTrashSyncDate == null)
				{
					device = await Reactivate(connection, login, connectedDevice);
				}
				else
				{
					this.LogDebug($"using known device id={device.DeviceId}");
				}

				// For example, version "1.2" with a manually entered serial gives "1.2-manual"
				// followed by a space and the platform's string.
				var appVersion = AppResources.Version;
				if (device != null && connectedDevice != null)
				{
					if (connectedDevice.IsSerialEnteredManually)
					{
						appVersion += "-manual";
					}
				}

				appVersion += $" {_platform}";
				var req = new LoginRequest
				{
					DeviceId = device.DeviceId,
					AppVersion = appVersion,
					Password = Encoding.UTF8.GetBytes(login.Password),
					User = Encoding.UTF8.GetBytes(login.Login),
					ClientSequenceNumber = device.SequenceNumber
				};
				if (readBooks != null)
				{
					SetupReadSessionData(req, readBooks, device);
				}

				var response = await PerformConnectionAction(() => connection.Async(c => c.Login(req)));
				// The sequence number and sync date are updated even when the error code is not
				// Ok. They are persisted by the SaveAsync call further down.
				device.SequenceNumber = response.SequenceNumber;
				device.LastSynchronizationDate = DateTime.Now;
				await _db.ProcessUnlimitedUpdateAsync(_security, response);

				if (response.ErrorCode == UnlimitedError.Ok)
				{
					OnUnlimitedStateUpdate?.Invoke(response);
				}

				// Revoked books are removed whatever the error code, while new books are fetched
				// below only on Ok.
				var removedBooksIds = await RemoveRevokedBooksAsync(response);

				var resp = new SessionData(response, device);

				DateTime? prevUnlExpiration = device.LastLicenseDate;
				DateTime newUnlExpiration = GetUnlimitedAccessExpirationDate();

				// Limits the expiry written to the device to one month and five days from now. For
				// example, a server expiry a year away is cut to that limit.
				var maxExpectedDifferenceInDateOnClientAndServer = DateTime.UtcNow.AddMonths(1).AddDays(5);
				if (newUnlExpiration > maxExpectedDifferenceInDateOnClientAndServer)
				{
					this.LogTrace($"{newUnlExpiration} is too far in the future, update unlimited only to {maxExpectedDifferenceInDateOnClientAndServer}");
					newUnlExpiration = maxExpectedDifferenceInDateOnClientAndServer;
				}

				var session = new SyncSession(this, _storage, connection, _coverDownloadService, resp, removedBooksIds);
				if (response.ErrorCode == UnlimitedError.Ok)
				{
					await ((ISyncSession)session).GetNewBooksAsync();
				}

				this.LogTrace($"unlimited expiration date changed from {prevUnlExpiration} to {newUnlExpiration}");

				// Sends empty id arrays, so the request only pulls the server's trashed and
				// restored lists. Any failure here is logged and does not abort the login.
				try
				{
					var trashResponse = await PerformConnectionAction(() => connection.Async(c => c.SynchronizeTrash(new long[0], new long[0])));
					if (trashResponse.IsError)
					{
						this.LogWarning("Error synchronizing trash");
					}
					else
					{
						_db.User.UpdateRemovedBooks(trashResponse.TrashedItemIds);
						_db.User.UpdateRestoredBooks(trashResponse.RestoredItemIds);
						device.LastTrashSyncDate = DateTime.Now;
					}
				}
				catch (Exception e)
				{
					this.LogReport(e, "LoginAsync exception");
				}

				await _db.SaveAsync();

				// Every available book id gets the same capped expiry, first on the device and
				// then in local storage.
				long[] bookIds = _db.User.AvailableBooks.Select(b => b.Id).ToArray();
				await connectedDevice.UpdateLicenseExpiration(newUnlExpiration, bookIds);
				await _storage.UpdateBookLicensesAsync(device, bookIds, newUnlExpiration);
				device.LastLicenseDate = newUnlExpiration;
				return session;
			}
			finally
			{
				// Disposes the connection whether the login succeeds or throws.
				connection.Dispose();
			}
		}

		public bool CanReadUnlimited()
		{
			return _db.GetUnlimitedAccess(_security).CanReadUnlimited();
		}

		public DateTime GetUnlimitedAccessExpirationDate()
		{
			return _db.GetUnlimitedAccessExpirationDate(_security);
		}

		/// <summary>
		/// Turns percentage progress into word regions. For example, with 10000 words, previous 20
		/// and furthest 50, the furthest word is 5000 and the previous word 2000. upWord is 4999,
		/// so words 2000–4999 are marked read with a one-second session. Books whose progress did
		/// not move forward add nothing. The device's LastSynchronizationDate must have a value,
		/// because .Value throws on null.
		/// </summary>
		private void SetupReadSessionData(LoginRequest request, ReadBookData[] read, KindleDevice device)
		{
			foreach (var data in read)
			{
				if (data.PreviousPercent != data.FurthestPercent)
				{
					long furthestReadWord = data.FurthestPercent * data.WordCount / 100;
					IReadRegions readRegions = new ReadRegions();
					readRegions.EnteredChapter(0, (int)data.WordCount);
					int previousReadWord = 0;
					if (data.PreviousPercent != null)
					{
						previousReadWord = (int)(data.PreviousPercent * data.WordCount / 100);
					}

					int upWord = (int)Math.Min(furthestReadWord, data.WordCount) - 1;
					if (upWord > previousReadWord)
					{
						readRegions.ReadWords(previousReadWord, upWord);
						var session = new BookReadSessions
						{
							BookId = data.BookId,
						};

						var readSession = new SingleReadSession();
						readSession.WordCount = (int)furthestReadWord;
						readSession.TimeZoneUtsOffset = (int)DateTimeOffset.Now.Offset.TotalHours;
						readSession.WasListening = false;
						readSession.ReadTimeSeconds = 1;
						readSession.TimeOffsetSeconds = (int) (DateTime.Now.Subtract(device.LastSynchronizationDate.Value).TotalSeconds);
						readSession.ReadRegions = Encoding.UTF8.GetBytes(readRegions.Serialize());
						session.AddReadSession(readSession);
						request.AddReadStats(session);
					}
				}
			}

			// Sessions are saved into the request only if at least one book produced stats.
			if (request.StatsCount > 0)
			{
				request.SaveSessions();
			}
		}

		/// <summary>
		/// Each removal is tried on its own. A failed removal is logged, raises no event and is
		/// left out of the result, so the returned ids are only books actually removed. A null list
		/// gives an empty array.
		/// </summary>
		private async Task<long[]> RemoveRevokedBooksAsync(LoginUnlimitedResponse response)
		{
			if (response.RevokedBooks == null)
			{
				return new long[0];
			}

			var result = new List<long>(response.RevokedBooks.Length);
			this.LogDebug($"got {response.RevokedBooks.Length} books to revoke");
			foreach (var id in response.RevokedBooks)
			{
				this.LogDebug($"will remove book id={id}");
				try
				{
					await _storage.RemoveBookAsync(id);
					this.LogDebug($"removed book id={id} from local store");
					OnBookRevoked?.Invoke(id);
					result.Add(id);
				}
				catch (Exception e)
				{
					this.LogWarning($"failed to remove book id={id}");
					this.LogReport(e, "RemoveRevokedBooksAsync exception");
				}
			}

			return result.ToArray();
		}

		/// <summary>
		/// Saves before raising OnBookMetaReceived, so listeners see the book already stored.
		/// </summary>
		internal async Task NotifyNewBookAsync(BookMeta meta)
		{
			_db.User.AddBook(meta);
			await _db.SaveAsync();
			OnBookMetaReceived?.Invoke(meta);
		}

		/// <summary>
		/// For example, pid "ABC" gives "Kindle||Kindle||ABC||Kindle".
		/// </summary>
		private string DeviceCode(string mountedDeviceId)
		{
			return "Kindle||Kindle||" + mountedDeviceId + "||Kindle";
		}

		/// <summary>
		/// Each event is raised with a null-conditional call, so no subscribers is allowed, and
		/// handlers run inline on the raising call.
		/// </summary>
		public event Action<RegisteredKindle> OnNewDeviceRegistered;
		public event Action<AbstractUnlimitedResponse> OnUnlimitedStateUpdate;
		public event Action<BookMeta> OnBookMetaReceived;
		public event Action<long> OnBookRevoked;
	}
}
