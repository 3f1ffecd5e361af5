// Stand-in for the product's book service (stubs/Server): the audiobook file calls the app's
// chapter downloads make. The core call answers with a link to a chapter's file, served at
// /audio/<audiobook id>/<file index> from the books folder's audio/<audiobook id>/<file index>.mp3.
using System;
using System.IO;
using System.Net;
using Ralmetra.Core.Comm.Enums;
using Ralmetra.Core.Comm.Packets;
using Ralmetra.Core.Comm.Packets.Requests.Audio;
using Ralmetra.Core.Comm.Packets.Responses.Audio;

namespace StubServer
{
    public sealed partial class BookServer
    {
        private const string AudioPath = "/audio/";

        /// <summary>Where a chapter's file stands: audio/&lt;audiobook id&gt;/&lt;file index&gt;.mp3 in the books folder.</summary>
        public string AudioFileOf(long audiobookId, int fileIndex) =>
            Path.Combine(Path.GetDirectoryName(State.Path), "audio", audiobookId.ToString(), fileIndex + ".mp3");

        private Packet AudioFileLink(AudioFileRequest request)
        {
            var file = new FileInfo(AudioFileOf(request.AudiobookId, request.FileIndex));
            if (!file.Exists)
            {
                throw new CoreError(Errors.ERR_UNKNOWN_DOC);
            }

            return new AudioFileResponse
            {
                AudiobookId = request.AudiobookId,
                FileIndex = request.FileIndex,
                Url = $"http://{Address}{AudioPath}{request.AudiobookId}/{request.FileIndex}",
                DownloadSize = file.Length,
            };
        }

        /// <summary>GET /audio/&lt;audiobook id&gt;/&lt;file index&gt;: the chapter's file, from the asked byte on ("Range: bytes=N-").</summary>
        private bool HandleAudioFile(HttpListenerRequest request, HttpListenerResponse response, string path)
        {
            string[] parts = path.Substring(AudioPath.Length).Split('/');
            if (request.HttpMethod != "GET" || parts.Length != 2 || !long.TryParse(parts[0], out long audiobookId)
                || !int.TryParse(parts[1], out int fileIndex) || !File.Exists(AudioFileOf(audiobookId, fileIndex)))
            {
                return false;
            }

            byte[] file = File.ReadAllBytes(AudioFileOf(audiobookId, fileIndex));
            long from = 0;
            string range = request.Headers["Range"];
            if (range != null && range.StartsWith("bytes=", StringComparison.Ordinal))
            {
                from = long.Parse(range.Substring(6).Split('-')[0]);
                response.StatusCode = 206;
            }

            response.ContentType = "audio/mpeg";
            response.ContentLength64 = file.Length - from;
            response.OutputStream.Write(file, (int)from, (int)(file.Length - from));
            return true;
        }
    }
}
