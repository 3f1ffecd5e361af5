// Stand-in for BASS.NET (Un4seen.Bass, not served as a package): a device that plays no sound.
// A stream is opened from a file (read through the caller's callbacks) or a URL; its length comes
// from the data size and the bitrate of the first MPEG audio frame. The device keeps each
// channel's state, position (advancing with the clock while playing, times the tempo), volume and
// end syncs, and answers play, pause, stop and seek as a device would. Positions are bytes of
// 16-bit PCM at the stream's sample rate and channel count.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Threading;

namespace Un4seen.Bass
{
    public static class Bass
    {
        internal sealed class Channel
        {
            public int Handle;
            public bool Decode;
            public Channel Source;
            public bool FreeSource;
            public BASS_FILEPROCS Procs;
            public IntPtr User;
            public long Length;
            public double BytesPerSecond;
            public long BasePosition;
            public Stopwatch Clock;
            public bool Paused;
            public float Tempo;
            public float Volume = 1f;
            public Timer EndTimer;
            public readonly Dictionary<int, (BASSSync type, SYNCPROC proc, IntPtr user)> Syncs = new();

            public bool Playing => Clock != null;

            public long Position
            {
                get
                {
                    if (Clock == null) return BasePosition;
                    var advanced = BasePosition + (long)(Clock.Elapsed.TotalSeconds * BytesPerSecond * (1 + Tempo / 100f));
                    return Math.Min(advanced, Length);
                }
            }
        }

        private static readonly object Sync = new();
        private static readonly Dictionary<int, Channel> Channels = new();
        private static readonly Dictionary<BASSConfig, int> Config = new();
        private static bool _initialized;
        private static int _nextHandle = 0x10000;
        private static BASSError _error;

        private static bool Fail(BASSError error)
        {
            _error = error;
            return false;
        }

        private static bool Ok()
        {
            _error = BASSError.BASS_OK;
            return true;
        }

        public static BASSError BASS_ErrorGetCode()
        {
            lock (Sync) return _error;
        }

        public static bool BASS_SetConfig(BASSConfig option, int newvalue)
        {
            lock (Sync)
            {
                Config[option] = newvalue;
                return Ok();
            }
        }

        public static bool BASS_Init(int device, int freq, BASSInit flags, IntPtr win)
        {
            lock (Sync)
            {
                if (_initialized) return Fail(BASSError.BASS_ERROR_ALREADY);
                _initialized = true;
                return Ok();
            }
        }

        /// <summary>Frees every channel (closing user files) and releases the device.</summary>
        public static bool BASS_Free()
        {
            List<Channel> all;
            lock (Sync)
            {
                if (!_initialized) return Fail(BASSError.BASS_ERROR_INIT);
                all = new List<Channel>(Channels.Values);
                foreach (var c in all) Remove(c);
                _initialized = false;
                Ok();
            }
            foreach (var c in all) c.Procs?.close?.Invoke(c.User);
            return true;
        }

        public static int BASS_StreamCreateFileUser(BASSStreamSystem system, BASSFlag flags, BASS_FILEPROCS procs, IntPtr user)
        {
            lock (Sync)
            {
                if (!_initialized)
                {
                    Fail(BASSError.BASS_ERROR_INIT);
                    return 0;
                }
            }
            long size = procs.length(user);
            var head = new byte[(int)Math.Min(size, 64 * 1024)];
            var buffer = Marshal.AllocHGlobal(Math.Max(head.Length, 1));
            int read;
            try
            {
                read = procs.read(buffer, head.Length, user);
                Marshal.Copy(buffer, head, 0, read);
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
            procs.seek(0, user);
            var channel = Open(head, read, size, flags);
            if (channel == null) return 0;
            channel.Procs = procs;
            channel.User = user;
            return channel.Handle;
        }

        public static int BASS_StreamCreateURL(string url, int offset, BASSFlag flags, DOWNLOADPROC proc, IntPtr user)
        {
            byte[] data;
            try
            {
                var uri = new Uri(url);
                if (uri.IsFile)
                {
                    data = File.ReadAllBytes(uri.LocalPath);
                }
                else
                {
                    using var client = new HttpClient();
                    data = client.GetByteArrayAsync(uri).GetAwaiter().GetResult();
                }
            }
            catch (Exception)
            {
                lock (Sync) Fail(BASSError.BASS_ERROR_FILEOPEN);
                return 0;
            }
            var channel = Open(data, data.Length, data.Length, flags);
            return channel?.Handle ?? 0;
        }

        private static Channel Open(byte[] head, int count, long size, BASSFlag flags)
        {
            lock (Sync)
            {
                if (!_initialized)
                {
                    Fail(BASSError.BASS_ERROR_INIT);
                    return null;
                }
                if (!MpegHeader.TryRead(head, count, out var audioStart, out var bitrate, out var sampleRate, out var channels))
                {
                    Fail(BASSError.BASS_ERROR_FILEFORM);
                    return null;
                }
                double seconds = (size - audioStart) * 8.0 / bitrate;
                var c = new Channel
                {
                    Handle = _nextHandle++,
                    Decode = flags.HasFlag(BASSFlag.BASS_STREAM_DECODE),
                    BytesPerSecond = sampleRate * channels * 2,
                };
                c.Length = (long)(seconds * c.BytesPerSecond);
                Channels[c.Handle] = c;
                Ok();
                return c;
            }
        }

        internal static int CreateTempo(int source, BASSFlag flags)
        {
            lock (Sync)
            {
                if (!Channels.TryGetValue(source, out var src) || !src.Decode)
                {
                    Fail(BASSError.BASS_ERROR_HANDLE);
                    return 0;
                }
                var c = new Channel
                {
                    Handle = _nextHandle++,
                    Source = src,
                    FreeSource = flags.HasFlag(BASSFlag.BASS_FX_FREESOURCE),
                    Length = src.Length,
                    BytesPerSecond = src.BytesPerSecond,
                    BasePosition = src.Position,
                };
                Channels[c.Handle] = c;
                Ok();
                return c.Handle;
            }
        }

        private static Channel Get(int handle)
        {
            if (Channels.TryGetValue(handle, out var c)) return c;
            Fail(BASSError.BASS_ERROR_HANDLE);
            return null;
        }

        public static bool BASS_ChannelPlay(int handle, bool restart)
        {
            lock (Sync)
            {
                var c = Get(handle);
                if (c == null) return false;
                if (c.Decode) return Fail(BASSError.BASS_ERROR_DECODE);
                if (restart) c.BasePosition = 0;
                else if (c.Playing) return Ok();
                Start(c);
                return Ok();
            }
        }

        private static void Start(Channel c)
        {
            c.Paused = false;
            c.Clock = Stopwatch.StartNew();
            c.EndTimer?.Dispose();
            double rate = c.BytesPerSecond * (1 + c.Tempo / 100f);
            var due = TimeSpan.FromSeconds(Math.Max(0, (c.Length - c.BasePosition) / rate));
            c.EndTimer = new Timer(_ => Ended(c), null, due, Timeout.InfiniteTimeSpan);
        }

        /// <summary>Takes the channel out of play, keeping where it stands.</summary>
        private static void Halt(Channel c)
        {
            c.BasePosition = c.Position;
            c.Clock = null;
            c.EndTimer?.Dispose();
            c.EndTimer = null;
        }

        private static void Ended(Channel c)
        {
            var fire = new List<(int, SYNCPROC, IntPtr)>();
            lock (Sync)
            {
                if (!c.Playing || !Channels.ContainsKey(c.Handle)) return;
                Halt(c);
                c.BasePosition = c.Length;
                foreach (var s in new List<int>(c.Syncs.Keys))
                {
                    var (type, proc, user) = c.Syncs[s];
                    if (!type.HasFlag(BASSSync.BASS_SYNC_END)) continue;
                    fire.Add((s, proc, user));
                    if (type.HasFlag(BASSSync.BASS_SYNC_ONETIME)) c.Syncs.Remove(s);
                }
            }
            foreach (var (s, proc, user) in fire) proc(s, c.Handle, 0, user);
        }

        public static bool BASS_ChannelPause(int handle)
        {
            lock (Sync)
            {
                var c = Get(handle);
                if (c == null) return false;
                if (c.Paused) return Fail(BASSError.BASS_ERROR_ALREADY);
                if (!c.Playing) return Fail(BASSError.BASS_ERROR_NOPLAY);
                Halt(c);
                c.Paused = true;
                return Ok();
            }
        }

        public static bool BASS_ChannelStop(int handle)
        {
            lock (Sync)
            {
                var c = Get(handle);
                if (c == null) return false;
                Halt(c);
                c.Paused = false;
                return Ok();
            }
        }

        public static long BASS_ChannelGetLength(int handle)
        {
            lock (Sync)
            {
                var c = Get(handle);
                if (c == null) return -1;
                Ok();
                return c.Length;
            }
        }

        public static long BASS_ChannelGetPosition(int handle)
        {
            lock (Sync)
            {
                var c = Get(handle);
                if (c == null) return -1;
                Ok();
                return c.Position;
            }
        }

        public static double BASS_ChannelBytes2Seconds(int handle, long pos)
        {
            lock (Sync)
            {
                var c = Get(handle);
                if (c == null || pos < 0)
                {
                    if (c != null) Fail(BASSError.BASS_ERROR_ILLPARAM);
                    return -1;
                }
                Ok();
                return pos / c.BytesPerSecond;
            }
        }

        /// <summary>Moves the channel to a time in seconds; a playing channel plays on from there.</summary>
        public static bool BASS_ChannelSetPosition(int handle, double seconds)
        {
            lock (Sync)
            {
                var c = Get(handle);
                if (c == null) return false;
                var bytes = (long)(seconds * c.BytesPerSecond);
                if (seconds < 0 || bytes > c.Length) return Fail(BASSError.BASS_ERROR_POSITION);
                bool playing = c.Playing;
                Halt(c);
                c.BasePosition = bytes;
                if (playing) Start(c);
                return Ok();
            }
        }

        public static bool BASS_ChannelSetAttribute(int handle, BASSAttribute attrib, float value)
        {
            lock (Sync)
            {
                var c = Get(handle);
                if (c == null) return false;
                switch (attrib)
                {
                    case BASSAttribute.BASS_ATTRIB_VOL:
                        if (value < 0) return Fail(BASSError.BASS_ERROR_ILLPARAM);
                        c.Volume = value;
                        break;
                    case BASSAttribute.BASS_ATTRIB_TEMPO:
                        if (c.Source == null || value <= -100) return Fail(BASSError.BASS_ERROR_ILLPARAM);
                        bool playing = c.Playing;
                        Halt(c);
                        c.Tempo = value;
                        if (playing) Start(c);
                        break;
                    default:
                        return Fail(BASSError.BASS_ERROR_ILLPARAM);
                }
                return Ok();
            }
        }

        public static int BASS_ChannelSetSync(int handle, BASSSync type, long param, SYNCPROC proc, IntPtr user)
        {
            lock (Sync)
            {
                var c = Get(handle);
                if (c == null) return 0;
                int sync = _nextHandle++;
                c.Syncs[sync] = (type, proc, user);
                Ok();
                return sync;
            }
        }

        public static bool BASS_ChannelRemoveSync(int handle, int sync)
        {
            lock (Sync)
            {
                var c = Get(handle);
                if (c == null) return false;
                return c.Syncs.Remove(sync) ? Ok() : Fail(BASSError.BASS_ERROR_HANDLE);
            }
        }

        /// <summary>Frees a stream (and a tempo stream's source when it was asked to); a user file is closed.</summary>
        public static bool BASS_StreamFree(int handle)
        {
            var closed = new List<Channel>();
            lock (Sync)
            {
                var c = Get(handle);
                if (c == null) return false;
                for (var x = c; x != null; x = x.FreeSource ? x.Source : null)
                {
                    if (!Channels.ContainsKey(x.Handle)) break;
                    Remove(x);
                    closed.Add(x);
                }
                Ok();
            }
            foreach (var x in closed) x.Procs?.close?.Invoke(x.User);
            return true;
        }

        private static void Remove(Channel c)
        {
            Halt(c);
            Channels.Remove(c.Handle);
        }
    }
}
