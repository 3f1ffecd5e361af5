/*
 * Builds a POST request for text-to-speech of one ebook, keyed by the ebook id under "ebookId".
 */
using System;

namespace Ralmetra.Core.Comm.Http.Catalogue
{
    public class GetTtsRequest : AbstractDownloadRequest
    {
        public const string GET_TTS_PATH = "request-tts/";
        public const string ArgsEbookId = "ebookId";

        public GetTtsRequest(string host)
            : base(host, GET_TTS_PATH)
        {
            Method = HttpMethod.POST;
            SendParamsAsPostBody = true;
        }

        /// <summary>
        /// Lets subclasses pick a path while keeping POST.
        /// </summary>
        protected GetTtsRequest(string host, string path)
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
