using System.IO;

namespace Ralmetra.Core.Comm.Packets.Responses
{
    /// <summary>
    /// The referral address of a device.
    /// </summary>
    public sealed class GetReferralUrlResponse : AbstractUrlResponse
    {
        public GetReferralUrlResponse()
        {
            Type = (short)Enums.Commands.RETRIEVE_REFERRAL_URL_OK;
        }

        internal GetReferralUrlResponse(BinaryReader reader) : base(reader)
        {
        }
    }
}
