using System.IO;

namespace Ralmetra.Core.Comm.Packets.Responses.Unlimited
{
    ///<summary>
    /// A response to the Login packet sent by the connected Unlimited.
    ///</summary>
    public class LoginUnlimitedResponse : AbstractUnlimitedResponse
    {
        /// <summary>
        /// A token
        /// </summary>
        public string SessionId
        {
            // A session identifier string, stored under SESSION_ID.
            get { return GetString(UnlimitedData.SESSION_ID); }
            set { PutString(UnlimitedData.SESSION_ID, value); }
        }

        /// <summary>
        /// Url to image with image of user
        /// </summary>
        public string AccountImageUrl
        {
            get { return GetString(UnlimitedData.ACCOUNT_IMAGE_URL); }
            set { PutString(UnlimitedData.ACCOUNT_IMAGE_URL, value); }
        }

        public LoginUnlimitedResponse()
        {
            // Reply code 16386 identifies this packet. The other subscription fields come from the
            // base class.
            Type = (short)Enums.Commands.UNLIMITED_LOGIN_OK;
        }

        internal LoginUnlimitedResponse(BinaryReader reader)
            : base(reader)
        {
        }
    }
}
