#if ANDROID
using Android.Content;
using Android.Media;
#endif
using Ralmetra.Core.Audio;
using Ralmetra.Core.Utils.Client.Extensions;
using Un4seen.Bass;
using Un4seen.Bass.AddOn.Fx;

namespace Ralmetra.Core.AudioPlayer.Services.Player;

/// <summary>
/// Process-wide wrapper over BASS; only one instance exists, reached through Instance, and the
/// custom file stream and end callback are held in static fields.
/// </summary>
public class BassAudioLibrary : IAudioLibrary
{
    private const string BassRegistrationEmail = "registration@example.com";
    private const string BassRegistrationKey = "YOUR_BASS_REGISTRATION_KEY";
    private const int Frequency = 44100;
    private const int BassConfigOption = 62;
    private const int BassDeviceSoftware = 524288;

    private static readonly Lazy<IAudioLibrary> LazyInstance = new(() => new BassAudioLibrary());
    private static readonly object SyncObj = new();

    private static Action _streamEndedAction;

    private static Stream _fs;

    /// <summary>
    /// The user value given to BASS with the file stream now held, so only its channel closes it.
    /// </summary>
    private static int _fsId;

    /// <summary>
    /// The delegate is kept in a field so it stays referenced while native code can still call it.
    /// </summary>
    private SYNCPROC _syncProc;

    /// <summary>
    /// The file callbacks, made once and kept in a field for the same reason: every file stream's channel
    /// calls them until it is freed.
    /// </summary>
    private readonly BASS_FILEPROCS _fileProcs = new(OnCloseStream, OnGetStreamLength, OnReadStream, OnSeekStream);

    private int _synchronizer;

    private int _syncStream;

    public static IAudioLibrary Instance => LazyInstance.Value;

    private BassAudioLibrary()
    {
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
#if ANDROID
            AudioManager audioManager = (AudioManager)Android.App.Application.Context.GetSystemService(Context.AudioService);
            int sessionId = audioManager.GenerateAudioSessionId();
            // The audio session id is applied before BASS_Init so the device that init opens picks
            // it up.
            Bass.BASS_SetConfig((BASSConfig)BassConfigOption, sessionId);
#endif

            if (!Bass.BASS_Init(-1, Frequency, (BASSInit)BassDeviceSoftware, IntPtr.Zero))
            {
                var err = Bass.BASS_ErrorGetCode();
                this.LogDebug($"Audio not initialized with error {err}");
                return false;
            }
            return true;
        }
        catch (Exception ex)
        {
            this.LogReport(ex, "Unable to init bass lib");
        }

        return false;
    }

    public bool SetTempo(int stream, float tempo)
    {
        // BASS_FX takes tempo as a percent change: 1.0 gives 0, 1.5 gives 50, 0.75 gives -25.
        return Bass.BASS_ChannelSetAttribute(stream, BASSAttribute.BASS_ATTRIB_TEMPO, (tempo * 100.0f) - 100.0f);
    }

    public bool Play(int stream, bool restart = false)
    {
        Bass.BASS_ChannelPlay(stream, restart);
        // Success is judged by the last BASS error code rather than the call's return value.
        return Bass.BASS_ErrorGetCode() == BASSError.BASS_OK;
    }

    public int CreateStreamFromUrl(string url)
    {
        return Bass.BASS_StreamCreateURL(url, 0, BASSFlag.BASS_DEFAULT, null, IntPtr.Zero);
    }

    /// <summary>
    /// Only one custom file stream exists at a time: opening a new one closes and replaces the
    /// static _fs that all the callbacks read.
    /// </summary>
    public int CreateStream(IAudioDecoderService decoder, string filePath)
    {
        ClearStream();
        _fs = decoder.Open(filePath);
        // The decode flag makes this a decoding channel, so it has to be wrapped, for example by
        // the tempo stream, before it can be heard.
        return Bass.BASS_StreamCreateFileUser(BASSStreamSystem.STREAMFILE_NOBUFFER, BASSFlag.BASS_STREAM_DECODE, _fileProcs, (IntPtr)(++_fsId));
    }

    private static bool OnSeekStream(long offset, nint user)
    {
        if (_fs is null)
        {
            return false;
        }

        try
        {
            _fs.Seek(offset, SeekOrigin.Begin);
            return true;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// A new buffer is allocated on every read; only the c bytes actually read are copied, and 0
    /// tells BASS that the stream has ended or the read failed.
    /// </summary>
    private static int OnReadStream(nint buffer, int length, nint user)
    {
        if (_fs is null)
        {
            return 0;
        }

        try
        {
            var buf = new byte[length];
            int c = _fs.Read(buf, 0, length);
            System.Runtime.InteropServices.Marshal.Copy(buf, 0, buffer, c);
            return c;
        }
        catch (Exception)
        {
            return 0;
        }
    }

    private static long OnGetStreamLength(nint user)
    {
        if (_fs is null)
        {
            return 0L;
        }

        return _fs.Length;
    }

    private static void OnCloseStream(nint user)
    {
        if (user == _fsId)
            ClearStream();
    }

    public long GetStreamLength(int stream)
    {
        return Bass.BASS_ChannelGetLength(stream);
    }

    public double TranslatePositionToSeconds(int stream, long position)
    {
        return Bass.BASS_ChannelBytes2Seconds(stream, position);
    }

    public int ConvertStreamToTempoChangeableStream(int stream)
    {
        // FREESOURCE frees the source stream together with the tempo stream, so the source must
        // not be freed on its own as well.
        return BassFx.BASS_FX_TempoCreate(stream, BASSFlag.BASS_FX_FREESOURCE);
    }

    public long GetStreamPosition(int stream)
    {
        return Bass.BASS_ChannelGetPosition(stream);
    }

    public bool Pause(int stream)
    {
        Bass.BASS_ChannelPause(stream);
        var result = Bass.BASS_ErrorGetCode();
        // Pausing a channel that is already paused still counts as success.
        return result is BASSError.BASS_OK or BASSError.BASS_ERROR_ALREADY;
    }

    public bool SetPosition(int stream, double position)
    {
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

    /// <summary>
    /// Only one end sync is tracked; setting a new one removes the previous sync before storing the
    /// new action.
    /// </summary>
    public void HandleOnStreamEnded(int stream, Action streamEndedAction)
    {
        if (_syncProc != null && _syncStream != 0 && _synchronizer != 0)
        {
            Bass.BASS_ChannelRemoveSync(_syncStream, _synchronizer);
            _streamEndedAction = null;
        }

        _streamEndedAction = streamEndedAction;
        _syncProc = OnStreamEnded;
        _syncStream = stream;
        // ONETIME makes the sync fire once, at the end of the stream, and then remove itself.
        _synchronizer = Bass.BASS_ChannelSetSync(stream, BASSSync.BASS_SYNC_ONETIME | BASSSync.BASS_SYNC_END, 0, _syncProc, IntPtr.Zero);
    }

    private static void OnStreamEnded(int handle, int channel, int data, nint user)
    {
        _streamEndedAction?.Invoke();
    }

    public void SetVolume(int stream, float volume)
    {
        Bass.BASS_ChannelSetAttribute(stream, BASSAttribute.BASS_ATTRIB_VOL, volume);
    }

    /// <summary>
    /// Runs under a lock because BASS may call the close callback from its own thread while Free
    /// also clears the stream.
    /// </summary>
    private static void ClearStream()
    {
        lock (SyncObj)
        {
            if (_fs is null)
            {
                return;
            }

            _fs.Close();
            _fs.Dispose();
            _fs = null;
        }
    }

    public void Free()
    {
        ClearStream();
        // The file stream is cleared before BASS is freed.
        Bass.BASS_Free();
    }
}
