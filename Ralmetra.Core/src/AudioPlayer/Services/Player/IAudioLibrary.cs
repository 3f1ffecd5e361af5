/*
 * Declares an audio engine wrapper that addresses streams by integer handles. CreateStream and
 * CreateStreamFromUrl return a handle, and the play, pause, stop, position, tempo, volume and free
 * calls take it. Most calls report their outcome as a bool, while lengths and positions come back
 * as long values that TranslatePositionToSeconds converts to seconds.
 */
using System;

namespace Ralmetra.Core.AudioPlayer.Services.Player
{
    public interface IAudioLibrary
    {
        void Register();

        bool Initialize();

        bool SetTempo(int stream, float tempo);

        bool Play(int stream, bool restart = false);

        int CreateStream(IAudioDecoderService decoder, string filePath);

        int CreateStreamFromUrl(string url);

        long GetStreamLength(int stream);

        double TranslatePositionToSeconds(int stream, long position);

        int ConvertStreamToTempoChangeableStream(int stream);

        long GetStreamPosition(int stream);

        bool Pause(int stream);

        bool SetPosition(int stream, double position);

        bool Stop(int stream);

        bool FreeStream(int stream);

        void HandleOnStreamEnded(int stream, Action streamEndedAction);

        void SetVolume(int stream, float volume);

        void Free();
    }
}
