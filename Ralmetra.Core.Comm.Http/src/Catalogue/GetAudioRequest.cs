/*
 * Builds a legacy POST request for audio of one ebook, addressed by its id.
 */
using System;

namespace Ralmetra.Core.Comm.Http.Catalogue
{
    /// <summary>
    /// Any use of the type draws an obsolete warning.
    /// </summary>
    [Obsolete("this is legacy audio download method. Use ...")]
    public class GetAudioRequest : AbstractDownloadRequest
    {
        /// <summary>
        /// This is the key under which EbookId is stored, and other code can read it.
        /// </summary>
        public const String ArgsEbookId = "ebookId";
        private const String AUDIO_PATH = "audio/";

        public GetAudioRequest(string host)
            : base(host, AUDIO_PATH)
        {
            Method = HttpMethod.POST;
            SendParamsAsPostBody = true;
        }

        /// <summary>
        /// Subclasses may use another path but keep the POST setup.
        /// </summary>
        protected GetAudioRequest(string host, string path)
            : base(host, path)
        {
            Method = HttpMethod.POST;
            SendParamsAsPostBody = true;
        }

        public Int64 EbookId
        {
            get { return GetQueryArg<Int64>(ArgsEbookId); }
            set { SetQueryArg(ArgsEbookId, value); }
        }
    }
}
