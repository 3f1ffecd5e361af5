/*
 * Asks over POST which audio is available for one ebook, and declares a filter for the kinds of
 * audio content.
 */
using System;

namespace Ralmetra.Core.Comm.Http.Catalogue
{
    /// <summary>
    /// Members take implicit values in the order they are declared: Any is 0, TtsOnly 1, LectorOnly
    /// 2 and TtsOrLector 3.
    /// </summary>
    public enum AudioContentFilter
    {
        Any,
        TtsOnly,
        LectorOnly,
        TtsOrLector,
    }

    public class GetAvailableAudioRequest : AbstractDownloadRequest
    {
        public const String AVAILABLE_AUDIO_PATH = "available-audio/";
        public const String ArgsEbookId = "ebookId";

        public GetAvailableAudioRequest(string host)
            : base(host, AVAILABLE_AUDIO_PATH)
        {
            Method = HttpMethod.POST;
            SendParamsAsPostBody = true;
        }

        protected GetAvailableAudioRequest(string host, string path)
            : base(host, path)
        {
            Method = HttpMethod.POST;
            SendParamsAsPostBody = true;
        }

        /// <summary>
        /// The id is stored under the "ebookId" key given by ArgsEbookId.
        /// </summary>
        public Int64 EbookId
        {
            get { return GetQueryArg<Int64>(ArgsEbookId); }
            set { SetQueryArg(ArgsEbookId, value); }
        }
    }
}
