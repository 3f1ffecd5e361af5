using System;
using Ralmetra.Core.Comm.Enums;
using Ralmetra.Core.Comm.Exceptions;
using Ralmetra.Mobile.AudioPlayer.Playback;
using Ralmetra.Mobile.IoC;

namespace Ralmetra.Mobile.Shared
{
    /// <summary>
    /// The player's view model in the older app: it tells the server's refusals apart by the
    /// error code of the protocol exception (or the one it wraps).
    /// </summary>
    public class RalmetraPlayerViewModel : PlayerViewModel
    {
        public RalmetraPlayerViewModel(IContainer container) : base(container)
        {
        }

        protected override bool CheckForAudioContentInPreparation(Exception exception)
        {
            return HasError(exception, Errors.ERR_PURCHASED_ITEM_PREPARING);
        }

        protected override bool CheckForDupplicateSubscription(Exception exception)
        {
            return HasError(exception, Errors.ERR_DUPLICATE_SUBSCRIPTION);
        }

        protected override bool CheckTtsGenerationLimit(Exception exception)
        {
            return HasError(exception, Errors.ERR_TTS_LIMIT_REACHED);
        }

        private static bool HasError(Exception exception, Errors error)
        {
            var protocolException = exception as ProtocolException ?? exception?.InnerException as ProtocolException;
            return protocolException != null && protocolException.Error == error;
        }
    }
}
