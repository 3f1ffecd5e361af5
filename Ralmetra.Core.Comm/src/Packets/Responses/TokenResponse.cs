/*
 * A token reply packet whose fields are six strings. They are handed to the auto-serializing base
 * class through the Props enum that PropertyList returns.
 */
using System;
using System.IO;
using Ralmetra.Core.Comm.Packets.Responses.Unlimited;

namespace Ralmetra.Core.Comm.Packets.Responses
{
    public class TokenResponse : AutoSerializedPacket
    {
        /// <summary>
        /// The type is fixed at 16390. The setter discards any assignment, so neither constructors
        /// nor callers can change it.
        /// </summary>
        public override short Type
        {
            get { return 16390; }
            set { }
        }

        protected override Type PropertyList
        {
            get { return typeof(Props); }
        }


        public TokenResponse()
        { }

        public TokenResponse(BinaryReader r, bool readInput = false)
            : base(r, readInput)
        { }

        public TokenResponse(Packet basePacket, BinaryReader r)
            : base(basePacket, r)
        { }

        public TokenResponse(int ver)
            : base(ver)
        {
        }

        public String Token { get; set; }
        public String TokenCheckSum { get; set; }
        public String TokenType { get; set; }
        public String RedirectUrl { get; set; }
        public String SearchForParameters { get; set; }
        public String AutoLoginUrl { get; set; }

        /// <summary>
        /// Its members name the six string properties above, one for each.
        /// </summary>
        public enum Props
        {
            Token,
            TokenCheckSum,
            TokenType,
            RedirectUrl,
            SearchForParameters,
            AutoLoginUrl
        }
    }
}
