/*
 * Downloads a document through a template method: GetDocumentStream turns the content-type flags
 * into a single file type, createRequest builds and signs a DownloadRequest, and readResponse
 * parses the reply into a DocResp. Subclasses supply the platform string, the signing secret and
 * the transport in GetStream. An error packet becomes a ProtocolException.
 */
using System;
using System.IO;
using Ralmetra.Core.Comm.Drm;
using Ralmetra.Core.Comm.Exceptions;
using Ralmetra.Core.Comm.Http;
using Ralmetra.Core.Comm.Packets;
using Ralmetra.Core.Comm.Packets.Responses;

namespace Ralmetra.Core.Comm.Client.Http
{
    internal abstract class AbstractSampleDownloader : ISampleDownloadConnection
    {
        public DocResp GetDocumentStream(long id, long version, long devId, Data.ListItems.DocumentContentType type)
        {
            // A value with no flag bits is rejected before any request is built.
            if (type == 0)
            {
                throw new NotSupportedException("unknown format");
            }
            // When several flags are set, the first match wins in the order 1, 2, 8, 4. For
            // example, 6 (2|4) gives Mobi, not Pdf. A value with only other bits, such as 16,
            // reaches the final throw.
            FileType fileType = FileType.Text;
            if (((int)type & 1) != 0)
            {
                fileType = FileType.Text;
            }
            else if (((int)type & 2) != 0)
            {
                fileType = FileType.Mobi;
            }
            else if (((int)type & 8) != 0)
            {
                fileType = FileType.Html;
            }
            else if (((int)type & 4) != 0)
            {
                fileType = FileType.Pdf;
            }
            else
            {
                throw new NotSupportedException("format is not supported: " + type.ToString());
            }
            // GetStream sends the request. Its returned stream is parsed directly, without
            // buffering.
            DownloadRequest req = createRequest(id, version, devId, fileType);
            Stream s = GetStream(req);
            return readResponse(s);
        }

        /// <summary>
        /// The file name is always the id plus ".epub", whatever file type was chosen.
        /// </summary>
        private DownloadRequest createRequest(long id, long ver, long devId, FileType type)
        {
            DownloadRequest downloadRequest = new DownloadRequest(DateTime.Now);
            downloadRequest.DeviceId = devId;
            downloadRequest.Scheme = DownloaderConnection.UseSsl ? "https" : "http";
            downloadRequest.Host = DownloadRequest.ServiceHost;
            downloadRequest.Port = DownloadRequest.ServicePort;
            downloadRequest.ServerPath = DownloadRequest.ServicePath;
            downloadRequest.PlatformVersion = Platform;
            downloadRequest.FileType = type;
            downloadRequest.Limit = 1;
            downloadRequest.ValidTimeMillis = SampleDownloaderFactory.ACCESS_TIMEOUT_MILLIS;
            downloadRequest.FileName = $"{id}.epub";
            downloadRequest.SerializationType = SerializerType.OPTIMIZED;
            downloadRequest.SynIndex = id.ToString();
            downloadRequest.Version = ver;
            downloadRequest.SerializationType = SerializerType.OPTIMIZED;
            // The auth code is computed last, after every other field has been set on the request.
            downloadRequest.AuthCode = downloadRequest.getHMac(Secret);
            return downloadRequest;
        }

        private DocResp readResponse(Stream s)
        {
            Packet packet = ResponseFactory.ReadResponse(new BinaryReader(s));
            if (packet is ErrorResponse)
            {
                // The error's Reason value becomes the exception's integer code.
                throw new ProtocolException((int)((ErrorResponse)packet).Reason);
            }
            if (!(packet is DocResp))
            {
                throw new Exception("invalid response type");
            }
			
			return (DocResp)packet;
			
        }

        protected abstract string Platform { get; }

        protected abstract byte[] Secret { get; }

        protected abstract Stream GetStream(DownloadRequest req);
    }
}
