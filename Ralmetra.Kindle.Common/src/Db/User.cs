using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Ralmetra.Kindle.Common.Models;

namespace Ralmetra.Kindle.Common.Db
{
    /// <summary>The signed-in user: credentials, plan, registered Kindles and the plan's books.</summary>
    public sealed class User
    {
        public string Login { get; set; }
        public string Password { get; set; }
        public Unlimited Unlimited { get; set; }
        public List<KindleDevice> Devices { get; set; } = new List<KindleDevice>();
        public List<BookMeta> AllBooks { get; set; } = new List<BookMeta>();

        /// <summary>The books of the plan; those in the trash are kept too and shown by the caller's choice.</summary>
        [JsonIgnore]
        public IEnumerable<BookMeta> AvailableBooks => AllBooks;

        /// <summary>A book the server lists again replaces the stored one, keeping what was learnt of it locally.</summary>
        public void AddBook(BookMeta book)
        {
            var stored = AllBooks.FirstOrDefault(b => b.Id == book.Id);
            if (stored != null)
            {
                book.DeviceStatus = stored.DeviceStatus;
                book.WasDownloaded |= stored.WasDownloaded;
                book.IsTrashed = stored.IsTrashed;
                book.LastKnownReadingPoint = stored.LastKnownReadingPoint;
                if (stored.AvailableVersion == book.AvailableVersion)
                {
                    book.TotalSize = stored.TotalSize;
                    book.Mobi6TextLength = stored.Mobi6TextLength;
                    book.Kf8TextLength = stored.Kf8TextLength;
                    book.TextLengthDetected = stored.TextLengthDetected;
                }

                AllBooks.Remove(stored);
            }

            AllBooks.Add(book);
        }

        public void AddDevice(KindleDevice device)
        {
            Devices.Add(device);
        }

        /// <summary>The Kindle with the same serial is replaced (a reactivation).</summary>
        public void ReplaceDevice(KindleDevice device)
        {
            Devices.RemoveAll(d => d.Serial == device.Serial);
            Devices.Add(device);
        }

        public void UpdateRemovedBooks(IEnumerable<long> trashedIds) => SetTrashed(trashedIds, true);

        public void UpdateRestoredBooks(IEnumerable<long> restoredIds) => SetTrashed(restoredIds, false);

        private void SetTrashed(IEnumerable<long> ids, bool isTrashed)
        {
            if (ids == null)
            {
                return;
            }

            var set = new HashSet<long>(ids);
            foreach (var book in AllBooks.Where(b => set.Contains(b.Id)))
            {
                book.IsTrashed = isTrashed;
            }
        }
    }
}
