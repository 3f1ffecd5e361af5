// Stand-in for BASS.NET (Un4seen.Bass, not served as a package): the flags, options and error codes
// that the audio player passes and reads. Values are the stand-in's own.
using System;

namespace Un4seen.Bass
{
    public enum BASSError
    {
        BASS_OK = 0,
        BASS_ERROR_FILEOPEN = 2,
        BASS_ERROR_HANDLE = 5,
        BASS_ERROR_FORMAT = 6,
        BASS_ERROR_POSITION = 7,
        BASS_ERROR_INIT = 8,
        BASS_ERROR_ALREADY = 14,
        BASS_ERROR_ILLPARAM = 20,
        BASS_ERROR_NOPLAY = 24,
        BASS_ERROR_FILEFORM = 41,
        BASS_ERROR_DECODE = 38,
    }

    public enum BASSConfig
    {
    }

    [Flags]
    public enum BASSInit
    {
        BASS_DEVICE_DEFAULT = 0,
    }

    public enum BASSAttribute
    {
        BASS_ATTRIB_VOL = 2,
        BASS_ATTRIB_TEMPO = 0x10000,
    }

    [Flags]
    public enum BASSFlag
    {
        BASS_DEFAULT = 0,
        BASS_STREAM_DECODE = 0x200000,
        BASS_FX_FREESOURCE = 0x10000,
    }

    public enum BASSStreamSystem
    {
        STREAMFILE_NOBUFFER = 0,
    }

    [Flags]
    public enum BASSSync
    {
        BASS_SYNC_END = 2,
        BASS_SYNC_ONETIME = unchecked((int)0x80000000),
    }

    public delegate void SYNCPROC(int handle, int channel, int data, IntPtr user);
    public delegate void DOWNLOADPROC(IntPtr buffer, int length, IntPtr user);
    public delegate void FILECLOSEPROC(IntPtr user);
    public delegate long FILELENPROC(IntPtr user);
    public delegate int FILEREADPROC(IntPtr buffer, int length, IntPtr user);
    public delegate bool FILESEEKPROC(long offset, IntPtr user);

    /// <summary>The callbacks through which a user file stream reads its data.</summary>
    public sealed class BASS_FILEPROCS
    {
        public FILECLOSEPROC close;
        public FILELENPROC length;
        public FILEREADPROC read;
        public FILESEEKPROC seek;

        public BASS_FILEPROCS(FILECLOSEPROC closeCallback, FILELENPROC lengthCallback, FILEREADPROC readCallback, FILESEEKPROC seekCallback)
        {
            close = closeCallback;
            length = lengthCallback;
            read = readCallback;
            seek = seekCallback;
        }
    }

    /// <summary>BASS.NET's registration: the name and key are kept; the stand-in plays no sound either way.</summary>
    public static class BassNet
    {
        internal static string Email;
        internal static string Key;

        public static void Registration(string email, string registrationKey)
        {
            Email = email;
            Key = registrationKey;
        }
    }
}
