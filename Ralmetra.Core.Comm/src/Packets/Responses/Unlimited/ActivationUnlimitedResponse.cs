using System;
using System.IO;

namespace Ralmetra.Core.Comm.Packets.Responses.Unlimited
{
    ///<summary>
    /// A response to the Activation packet.
    ///</summary>
    public class ActivationUnlimitedResponse : AbstractUnlimitedResponse
    {
        ///<summary>
        /// Contains an Id of a device currently being registered,
        /// -1 if the registration failed
        ///</summary>
        public long DeviceId
        {
            // The summary calls -1 a failed registration, but an absent field reads as 0.
            get { return GetLong(UnlimitedData.DEVICE_ID); }
            set { PutLong(UnlimitedData.DEVICE_ID, value); }
        }

        ///<summary>
        /// A token
        ///</summary>
        public String Token
        {
            // A login token is carried in the dictionary under UnlimitedData.TOKEN, with the same
            // access as the other fields.
            get { return GetString(UnlimitedData.TOKEN); }
            set { PutString(UnlimitedData.TOKEN, value); }
        }

        ///<summary>
        /// User ID
        ///</summary>
        public long UserId
        {
            // An absent user ID reads as 0.
            get { return GetLong(UnlimitedData.USER_ID); }
            set { PutLong(UnlimitedData.USER_ID, value); }
        }

        ///<summary>
        /// User Login
        ///</summary>
        public String UserLogin
        {
            get { return GetString(UnlimitedData.USER_LOGIN); }
            set { PutString(UnlimitedData.USER_LOGIN, value); }
        }

        ///<summary>
        /// User referral URL
        ///</summary>
        public String UserReferralUrl
        {
            get { return GetString(UnlimitedData.USER_REFERRAL_URL); }
            set { PutString(UnlimitedData.USER_REFERRAL_URL, value); }
        }

        public ActivationUnlimitedResponse()
        {
            // Reply code 16384 identifies this packet. The reader constructor gets its type from
            // the stream instead.
            Type = (short)Enums.Commands.UNLIMITED_ACTIVATION_OK;
        }

        internal ActivationUnlimitedResponse(BinaryReader reader)
            : base(reader)
        {
        }
    }
}
