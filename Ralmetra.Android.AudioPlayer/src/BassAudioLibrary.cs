/*
 * Wraps the BASS audio engine and its tempo add-on behind IAudioLibrary, passing integer channel
 * handles straight through to BASS. Local files are read by managed code: CreateStream opens a
 * Stream through the decoder, and BASS pulls its bytes through four static callbacks that share
 * the static _fs, _fsId and SyncObj. Streams from CreateStream are decode-only, so a caller wraps
 * them with ConvertStreamToTempoChangeableStream before Play, Pause or SetTempo. Initialize must
 * succeed before any stream call. Free closes the open file and shuts the engine down.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using Android.OS;
using Ralmetra.Core.AudioPlayer.Services;
using Ralmetra.Core.AudioPlayer.Services.Player;
using Un4seen.Bass;
using Un4seen.Bass.AddOn.Fx;

namespace Ralmetra.Android.AudioPlayer
{
    public class BassAudioLibrary : IAudioLibrary
    {
        private readonly ILogService _logService;
        private const string BassRegistrationEmail = "YOUR_BASS_REGISTRATION_EMAIL";
        private const string BassRegistrationKey = "YOUR_BASS_REGISTRATION_KEY";
        private static readonly object SyncObj = new object();
        /// <summary>
        /// Holds the end-of-stream delegate passed to BASS so it stays referenced while its sync is
        /// registered.
        /// </summary>
        private SYNCPROC _syncproc;
        private int _synchronizer;
        private int _syncStream;
        // The callbacks are made once and kept in a field so the delegates are not garbage-collected
        // while native code still calls them: every file stream's channel calls them until it is freed.
        private readonly BASS_FILEPROCS _myStreamCreateUser = new BASS_FILEPROCS(OnCloseStream, OnGetStreamLength, OnReadStream, OnSeekStream);
        private static Stream _fs;
        // The user value given to BASS with the file stream now held, so only its channel closes it.
        private static int _fsId;
        /// <summary>
        /// Static so the static OnStreamEnded can reach it; only the most recent handler is kept.
        /// </summary>
        private static Action _streamEndedAction;

        public BassAudioLibrary(ILogService logService)
        {
            _logService = logService;
        }

        private void Registration(string email, string registrationKey)
        {
            BassNet.Registration(email, registrationKey);
        }

        public void Register()
        {
            Registration(BassRegistrationEmail, BassRegistrationKey);
        }

        public bool Initialize()
        {
            try
            {
                // Keeps the output device running even while nothing is playing.
                Bass.BASS_SetConfig(BASSConfig.BASS_CONFIG_DEV_NONSTOP, 1);

                // Device -1 is the system default output, opened at 44100 Hz.
                if (!Bass.BASS_Init(-1, 44100, BASSInit.BASS_DEVICE_DEFAULT, System.IntPtr.Zero))
                {
                    var error = Bass.BASS_ErrorGetCode();
                    Console.WriteLine(string.Format("Audio not initialized with error {0}", error));
                }
                else
                {
                    // Runs only after a successful init; errors here are only printed, so they
                    // never fail initialization.
                    TryToRemoveBassTmpFile();
                    return true;
                }
            }
            catch (Exception ex)
            {
                _logService.BlackBox(ex, "Unable to init bass lib");
                Console.WriteLine(ex);
            }
            // False when BASS_Init fails or throws.
            return false;
        }

        private void TryToRemoveBassTmpFile()
        {
            try
            {
                var parentFolder = global::Android.OS.Environment.ExternalStorageDirectory.AbsolutePath;
                Console.WriteLine(parentFolder);
                var filePath = Path.Combine(parentFolder, "bass.pcm");
                if (System.IO.File.Exists(filePath))
                {
                    System.IO.File.Delete(filePath);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
        }

        public bool SetTempo(int stream, float tempo)
        {
            // BASS tempo is a percentage change, so a factor becomes percent: 1.25 gives 25 (25%
            // faster), 1.0 gives 0 (unchanged), 0.8 gives -20.
            return Bass.BASS_ChannelSetAttribute(stream, BASSAttribute.BASS_ATTRIB_TEMPO, tempo * 100f - 100.0f);
        }

        public bool Play(int stream, bool restart = false)
        {
            // Success is judged from the error code that BASS sets for this call.
            Bass.BASS_ChannelPlay(stream, restart);
            return Bass.BASS_ErrorGetCode() == BASSError.BASS_OK;
        }

        /// <summary>Creates a stream from url</summary>
        /// <returns>The stream created</returns>
        /// <param name = "url">The URL of the file to stream</param>
        public int CreateStreamFromUrl(string url)
        {
            return Bass.BASS_StreamCreateURL(url, 0, BASSFlag.BASS_DEFAULT, null, IntPtr.Zero);
        }

        public int CreateStream(IAudioDecoderService decoder, string filePath)
        {
            // Only one file stream is held, so opening a second file closes the first.
            ClearStream();
            _fs = decoder.Open(filePath);
            // NOBUFFER makes BASS read through the callbacks on demand. DECODE means the channel
            // is not played directly. The incremented user value tags this stream so a later close
            // of an older channel is ignored.
            return Bass.BASS_StreamCreateFileUser(BASSStreamSystem.STREAMFILE_NOBUFFER, BASSFlag.BASS_STREAM_DECODE,
                _myStreamCreateUser, (System.IntPtr)(++_fsId));
        }
        private static bool OnSeekStream(long offset, System.IntPtr user)
        {
            if (_fs == null)
                return false;

            try
            {
                // BASS passes an absolute offset, so seeking is always from the start.
                _fs.Seek(offset, SeekOrigin.Begin);
                return true;
            }
            catch
            {
                return false;
            }
        }

        private static int OnReadStream(IntPtr buffer, int length, System.IntPtr user)
        {
            if (_fs == null)
                return 0;

            try
            {
                // BASS hands over a native buffer, so bytes are read into a managed array and only
                // the bytes actually read are copied across. A null stream or an exception yields
                // 0 bytes.
                byte[] bytes = new byte[length];
                var read = _fs.Read(bytes, 0, length);
                Marshal.Copy(bytes, 0, buffer, read);

                return read;
            }
            catch (Exception)
            {
                return 0;
            }
        }

        private static long OnGetStreamLength(IntPtr user)
        {
            if (_fs == null)
                return 0;

            // Gives 0 when no file is open.
            return _fs.Length;
        }

        private static void OnCloseStream(IntPtr user)
        {
            // A stale channel closing after a newer CreateStream carries an older id and leaves
            // the current file open.
            if (user == (IntPtr)_fsId)
                ClearStream();
        }

        public long GetStreamLength(int stream)
        {
            return Bass.BASS_ChannelGetLength(stream);
        }

        public double TranslatePositionToSeconds(int stream, long position)
        {
            // Converts a byte position from GetStreamPosition or GetStreamLength into seconds.
            return Bass.BASS_ChannelBytes2Seconds(stream, position);
        }

        public int ConvertStreamToTempoChangeableStream(int stream)
        {
            // FREESOURCE makes BASS free the decode source when the tempo stream is freed, so only
            // the returned handle needs FreeStream.
            return BassFx.BASS_FX_TempoCreate(stream, BASSFlag.BASS_FX_FREESOURCE);
        }

        public long GetStreamPosition(int stream)
        {
            return Bass.BASS_ChannelGetPosition(stream);
        }

        public bool Pause(int stream)
        {
            // Reports success from the error code, counting ALREADY as success, so pausing a
            // paused channel returns true.
            Bass.BASS_ChannelPause(stream);
            var error = Bass.BASS_ErrorGetCode();
            return error == BASSError.BASS_OK || error == BASSError.BASS_ERROR_ALREADY;
        }

        public bool SetPosition(int stream, double position)
        {
            // The double overload takes the position in seconds, not bytes.
            return Bass.BASS_ChannelSetPosition(stream, position);
        }

        public bool Stop(int stream)
        {
            return Bass.BASS_ChannelStop(stream);
        }

        public bool FreeStream(int stream)
        {
            return Bass.BASS_StreamFree(stream);
        }

        public void HandleOnStreamEnded(int stream, System.Action streamEndedAction)
        {
            // Drops the previous sync first, so at most one end handler is registered at a time.
            if (_syncproc != null && _syncStream != 0 && _synchronizer != 0)
            {
                Bass.BASS_ChannelRemoveSync(_syncStream, _synchronizer);
                _streamEndedAction = null;
            }

            _streamEndedAction = streamEndedAction;
            _syncproc = OnStreamEnded;
            _syncStream = stream;
            // ONETIME makes the sync fire once and then remove itself.
            _synchronizer = Bass.BASS_ChannelSetSync(stream, BASSSync.BASS_SYNC_END |
                                                     BASSSync.BASS_SYNC_ONETIME, 0, _syncproc, System.IntPtr.Zero);
        }

        private static void OnStreamEnded(int handle, int channel, int data, System.IntPtr user)
        {
            if (_streamEndedAction != null)
            {
                _streamEndedAction();
            }
        }

        public void SetVolume(int stream, float volume)
        {
            Bass.BASS_ChannelSetAttribute(stream, BASSAttribute.BASS_ATTRIB_VOL, volume);
        }

        /// <summary>
        /// Closes and nulls the shared stream under the lock. Afterward the callbacks see null and
        /// report no data, zero length or a failed seek.
        /// </summary>
        static void ClearStream()
        {
            lock (SyncObj)
            {
                if (_fs == null)
                    return;

                _fs.Close();
                _fs.Dispose();
                _fs = null;
            }
        }

        public void Free()
        {
            ClearStream();
            // Closing the managed file first means no open file remains once BASS releases all
            // channels.
            Bass.BASS_Free();
        }
    }
}
