// Stand-in for the product's book service (stubs/Server): the service's state (books, devices,
// registered accounts, the user's synced items and reviews), kept as a JSON file beside the books.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace StubServer
{
    public sealed class Device
    {
        public long Id { get; set; }
        public string Code { get; set; }

        /// <summary>A Kindle activated when the account's Kindle limit was reached: it holds no slot of the subscription until a recycle gives it one.</summary>
        public bool OverLimit { get; set; }

        /// <summary>The account that activated the device last.</summary>
        public string Login { get; set; }

        /// <summary>Kind/key of each synced item the device synced -> when it last did, in the server's clock (ms).</summary>
        public Dictionary<string, long> Synced { get; set; } = new Dictionary<string, long>();
    }

    /// <summary>An account registered through the service (the command line's account is not kept here).</summary>
    public sealed class Account
    {
        public string Login { get; set; }
        public string Password { get; set; }
        public string Email { get; set; }
    }

    /// <summary>
    /// One synced item of the user (position, bookmark, quote, note, shelf, rating...): its kind, its
    /// sync id, when it was last written (the server's clock, ms) and its bytes as the client sent them.
    /// </summary>
    public sealed class SyncRecord
    {
        public string Kind { get; set; }
        public string Key { get; set; }
        public long Modified { get; set; }
        public bool WithDictionary { get; set; }
        public byte[] Data { get; set; }
    }

    public sealed class ServerState
    {
        public const string FileName = "server-state.json";

        [JsonIgnore]
        public string Path { get; private set; }

        public long NextBookId { get; set; } = 1;
        public long NextDeviceId { get; set; } = 1;
        public List<Book> Books { get; set; } = new List<Book>();
        public List<Device> Devices { get; set; } = new List<Device>();
        public List<Account> Accounts { get; set; } = new List<Account>();

        /// <summary>The recycles the account has made (see BookServer.RecyclesAllowed).</summary>
        public int RecyclesUsed { get; set; }
        public List<SyncRecord> SyncItems { get; set; } = new List<SyncRecord>();
        public List<long> Trash { get; set; } = new List<long>();
        public List<StoredReview> Reviews { get; set; } = new List<StoredReview>();

        /// <summary>Token the operator sign-in page issued -> the account it was issued to.</summary>
        public Dictionary<string, string> OperatorTokens { get; set; } = new Dictionary<string, string>();

        /// <summary>Book id -> the furthest word a Kindle's reading stats reported.</summary>
        public Dictionary<long, long> WordsRead { get; set; } = new Dictionary<long, long>();

        public static ServerState Load(string booksFolder)
        {
            string path = System.IO.Path.Combine(booksFolder, FileName);
            var state = File.Exists(path)
                ? JsonConvert.DeserializeObject<ServerState>(File.ReadAllText(path)) ?? new ServerState()
                : new ServerState();
            state.Path = path;
            return state;
        }

        /// <summary>Writes the whole state; callers hold the lock on this object.</summary>
        public void Save()
        {
            string temp = Path + ".tmp";
            File.WriteAllText(temp, JsonConvert.SerializeObject(this, Formatting.Indented));
            File.Move(temp, Path, true);
        }
    }
}
