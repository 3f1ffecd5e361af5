/*
 * Builds a POST request for the audio table of contents of one ebook.
 */
using System;

namespace Ralmetra.Core.Comm.Http.Catalogue
{
    public class GetAudioTocRequest : AbstractDownloadRequest
    {
        public const String AUDIO_TOC_PATH = "audio-toc/";

        /// <summary>
        /// The public constructor and the protected one both switch the request to POST.
        /// </summary>
        public GetAudioTocRequest(string host)
            : base(host, AUDIO_TOC_PATH)
        {
            Method = HttpMethod.POST;
            SendParamsAsPostBody = true;
        }

        protected GetAudioTocRequest(string host, string path)
            : base(host, path)
        {
            Method = HttpMethod.POST;
            SendParamsAsPostBody = true;
        }

        /// <summary>
        /// The id is stored under CATALOGUE_ARG_ID rather than the "ebookId" key the other audio
        /// requests use.
        /// </summary>
        public Int64 EbookId
        {
            get { return GetQueryArg<Int64>(CATALOGUE_ARG_ID); }
            set { SetQueryArg(CATALOGUE_ARG_ID, value); }
        }
    }
}
