/*
 * Keeps one in-memory Store loaded from a file through the injected serializer, repairs it at
 * startup, and writes the whole store back to the file after each change. The constructor loads
 * the file and normalizes it: it resets stale or missing update state, fills in missing server
 * addresses and country, creates a missing resolver and turns Unknown book statuses into New. If
 * any of that fails, the file is deleted and default data is used instead. The interface
 * properties hand out the live store objects, so changes made through them reach disk only when
 * SaveAsync or another saving call runs. Server-config and country changes are saved first and
 * then announced through events.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Ralmetra.Kindle.Common.Data;
using Ralmetra.Kindle.Common.Db.Events;
using Ralmetra.Kindle.Common.Events;
using Ralmetra.Kindle.Common.Exceptions;
using Ralmetra.Kindle.Common.Extensions;
using Ralmetra.Kindle.Common.Helpers;
using Ralmetra.Kindle.Common.Models;
using Ralmetra.Kindle.Common.Sync;
using Ralmetra.Kindle.Utils.Client.Extensions;
using Optional;

namespace Ralmetra.Kindle.Common.Db
{
    public sealed class JsonDb : IKindleDatabase, IDisposable
    {
        private readonly IDbSerializer serializer;
        private readonly string file;
        /// <summary>
        /// The single copy of all data; each Save serializes it in full and replaces the file's
        /// contents.
        /// </summary>
        private readonly Store store;

        public JsonDb(IDbSerializer serializer, string file)
        {
            this.LogDebug("Path to db file is " + file);
            if (string.IsNullOrWhiteSpace(file))
            {
                throw new ArgumentNullException(nameof(file));
            }
            if (serializer == null)
            {
                throw new ArgumentNullException(nameof(serializer));
            }

            this.serializer = serializer;
            this.file = file;
            if (File.Exists(file))
            {
                try
                {
                    var data = File.ReadAllBytes(file);
                    store = serializer.LoadStore(data);
                    // This is set in memory only and reaches the file on the next Save.
                    store.App.LastRunDate = DateTime.UtcNow;
                    // Files without update state get a fresh one, so the code below can
                    // dereference it safely.
                    store.Update.SomeNotNull()
                        .MatchNone(() =>
                        {
                            store.Update = new UpdateState();
                        });

                    store.Update.UpdateCheckedDate.SomeNotNull()
                        .MatchSome(updateCheckedDate =>
                            {
                                // Update state checked a day or more ago is discarded. For
                                // example, a check 25 hours old is reset, while one 23 hours old
                                // is kept.
                                if (DateTime.Now - updateCheckedDate >= TimeSpan.FromDays(1))
                                {
                                    store.Update = new UpdateState();
                                }
                            });
                    // Clears an in-progress flag persisted by an earlier run.
                    store.Update.InProgress = false;
                    
                    // If any one of the three is missing, all three go back to defaults together,
                    // so a stored custom base address is replaced when only the server address is
                    // empty.
                    if (string.IsNullOrEmpty(store.App.BaseAddress) || 
                        string.IsNullOrEmpty(store.App.ServerAddress) || 
                        !store.App.Country.HasValue)
                    {
                        store.App.BaseAddress = AppConstants.BaseUrl;
                        store.App.ServerAddress = AppConstants.SyncServerUrl;
                        store.App.Country = Application.DefaultCountry.Some();
                    }
                    
                    store.Resolver.SomeNotNull()
                        .MatchNone(() =>
                            {
                                store.Resolver = new Resolver();
                            });
                    // This may call Save, which also writes every normalization made above.
                    FixUnknownBookStatuses();
                }
                catch (Exception ex)
                {
                    // Any failure while reading, deserializing or normalizing drops the whole
                    // file, so stored user data is lost and defaults take its place.
                    this.LogReport(ex, "JsonDb.ctor exception");
                    File.Delete(file);
                    store = CreateStore();
                }
            }
            else
            {
                store = CreateStore();
            }

            // The client id is created once and saved at once so it stays the same across runs. A
            // newly created store is first written to disk here.
            if (store.App.ClientId == null)
            {
                store.App.ClientId = Guid.NewGuid().ToString();
                this.Save();
            }
        }

        /// <summary>
        /// Books in Unknown status are set to New and the store is saved. The ids are logged and a
        /// single report is sent for the whole batch.
        /// </summary>
        private void FixUnknownBookStatuses()
        {
            var bookStatusUndefineds = store.GetAllBooks().Where(b => b.DeviceStatus == DeviceBookStatus.Unknown).ToList();
            if (bookStatusUndefineds.Any())
            {
                var ids = string.Join(", ", bookStatusUndefineds.Select(x => x.Id));
                foreach (var bookStatusUndefined in bookStatusUndefineds)
                {
                    bookStatusUndefined.DeviceStatus = DeviceBookStatus.New;
                }
                Save();
                this.LogDebug($"{nameof(JsonDb)} ids of publication with unknown status: {ids}.");
                this.LogReport(new UnknownBooksException(), $"Database contains books with unknown status");
            };
        }

        /// <summary>
        /// Default data for a first run: IsFirstLaunch is true and no User is set.
        /// </summary>
        private static Store CreateStore()
        {
            return new Store()
            {
                App = new Application
                {
                    LastRunDate = DateTime.UtcNow,
                    IsAutoSync = true,
                    IsAutoStart = true,
                    IsAutoUpdate = true,
                    IsLoadAllBooks = false,
                    IsFirstLaunch = true,
                    BaseAddress = AppConstants.BaseUrl,
                    ServerAddress = AppConstants.SyncServerUrl,
                    Country = Application.DefaultCountry.Some()
                },
                Update = new UpdateState(),
                Resolver = new Resolver()
            };
        }

        /// <summary>
        /// There is nothing to release, because the file is opened only inside each ReadAllBytes or
        /// WriteAllBytes call.
        /// </summary>
        void IDisposable.Dispose()
        {
        }


        /// <summary>
        /// These return the live store objects, not copies.
        /// </summary>
        Application IKindleDatabase.App => store.App;

        User IKindleDatabase.User => store.User;

        UpdateState IKindleDatabase.Update => store.Update;

        Resolver IKindleDatabase.Resolver => store.Resolver;

        /// <summary>
        /// Writes synchronously and overwrites the file directly, with no temporary file.
        /// </summary>
        private void Save()
        {
            var data = serializer.GetBytes(store);
            File.WriteAllBytes(file, data);
        }

        /// <summary>
        /// Runs synchronously and returns a task that has already completed.
        /// </summary>
        Task IKindleDatabase.SaveAsync()
        {
            Save();
            return Task.FromResult(true);
        }

        Task IKindleDatabase.LogoutAsync()
        {
            // Dropping the user also drops the book list held under it.
            store.User = null;
            Save();
            return Task.FromResult(true);
        }

        void IKindleDatabase.SetUser(string login, string password)
        {
            store.User = new User
            {
                Login = login,
                Password = password
            };
            Save();
        }

        void IKindleDatabase.SaveServerConfig(ServerConfig serverConfig)
        {
            if (serverConfig == null)
            {
                throw new ArgumentNullException(nameof(serverConfig));
            }

            store.App.BaseAddress = serverConfig.BaseAddress;
            store.App.ServerAddress = serverConfig.SyncAddress;

            // The event fires only after the file has been written, so subscribers see the stored
            // config.
            Save();
            AppConfigEvents.ServerConfigStored.Publish(serverConfig);
        }

        void IKindleDatabase.ChangeCountry(Country country)
        {
            store.App.Country = country.Some();
            Save();
            DomainEvents.CountryChanged.Publish();
        }

        Task IKindleDatabase.UpdateBookDeviceStatus(System.Collections.Generic.IList<Kindle.UsbCommon.DeviceBookMeta> booksLoadedOnDevice)
        {
            // A book found on the device by id is marked as downloaded and LoadedOnDevice. A book
            // that was downloaded earlier but is now absent becomes RemovedFromDevice unless it is
            // InPreparing. Books never downloaded keep their status. For example, book 7,
            // downloaded earlier and missing from the list, moves from LoadedOnDevice to
            // RemovedFromDevice.
            foreach (var userAvailableBook in store.User.AvailableBooks)
            {
                if (booksLoadedOnDevice.Any(x => x.BookId == userAvailableBook.Id))
                {
                    userAvailableBook.WasDownloaded = true;
                    userAvailableBook.DeviceStatus = DeviceBookStatus.LoadedOnDevice;
                }
                else
                {
                    if (userAvailableBook.WasDownloaded
                        && userAvailableBook.DeviceStatus != DeviceBookStatus.InPreparing)
                    {
                        userAvailableBook.DeviceStatus = DeviceBookStatus.RemovedFromDevice;
                    }
                }
            }

            Save();

            return Task.CompletedTask;
        }
    }
}
