/*
 * Extends a buy status with a transaction identifier and a redirect URL. ToStream writes the base
 * status first and then the two strings, and the reader constructor reads the status as an Int16
 * followed by the same two strings.
 */
using System;
using System.IO;

namespace Ralmetra.Core.Comm.Packets.Responses.Catalogue
{
    public class TransactionBegunStatusResponse : BuyStatusResponse
    {
        #region Using

        public override uint Length
        {
            get
            {
                // The two strings are measured the same way they are written, and added to the
                // base size.
                return base.Length + (uint) (getStringLength(TransactionGuid) + getStringLength(RedirectUrl));
            }

            protected set
            {
                base.Length = value;
            }
        }

        #endregion //Using

        #region Init

        public string TransactionGuid { get; set; }

        public string RedirectUrl { get; set; }

        #endregion //Init

        #region Ctor & Dtor

        public TransactionBegunStatusResponse()
        {
            Type = 0x816;
        }

        /// <summary>
        /// Reads the status itself instead of calling a base reader constructor, so any change to
        /// the base status layout must be repeated here.
        /// </summary>
        public TransactionBegunStatusResponse(BinaryReader reader)
        {
            Status = (BuyStatus) reader.ReadInt16();
            TransactionGuid = ReadString(reader);
            RedirectUrl = ReadString(reader);
        }

        #endregion //Ctor & Dtor

        #region Methods

        public override void ToStream(BinaryWriter writer)
        {
            //base
            base.ToStream(writer);

            writeString(writer, TransactionGuid);
            writeString(writer, RedirectUrl);
            writer.Flush();
        }

        #endregion //Methods
    }
}
