/*
 * Reports a client's balance, points and rank alongside a buy status. Its properties keep nothing
 * in fields of their own; each get and set goes through typed Get and Put calls on the base under
 * a CatalogueData key, so the base stores them and handles their serialization.
 */
using System.IO;

namespace Ralmetra.Core.Comm.Packets.Responses.Catalogue.New
{
    /// <summary>
    /// Response to AccountInfoBuyNewRequest
    /// </summary>
    public class AccountInfoBuyNewResponse : BuyStatusNewResponse
    {
        #region Constructors
        
        /// <summary>
        /// A new response starts with a successful status.
        /// </summary>
        public AccountInfoBuyNewResponse() : base()
        {
            Type = 0x826;
            Status = BuyStatus.OK;
        }

        public AccountInfoBuyNewResponse(BinaryReader input) : base(input)
        {
        }

        #endregion // Constructors

        #region Props
        
        /// <summary>
        /// Available client money on account
        /// </summary>
        public decimal AccountMoney
        {
            get { return GetDecimal(CatalogueData.BALANCE_CURRENT_VALUE); }
            set { PutDecimal(CatalogueData.BALANCE_CURRENT_VALUE, value); }
        }

        /// <summary>
        /// Client's account points
        /// </summary>
        public int AccountPoints
        {
            get { return GetInt(CatalogueData.ACCOUNT_CURRENT_POINTS); }
            set { PutInt(CatalogueData.ACCOUNT_CURRENT_POINTS, value); }
        }

        /// <summary>
        /// Info about Client's rank
        /// </summary>
        public UserRank Rank
        {
            // Rank is stored as a single byte and cast back to UserRank on read.
            get { return (UserRank) GetByte(CatalogueData.ACCOUNT_RANK); }
            set { PutByte(CatalogueData.ACCOUNT_RANK, (byte) value); }
        }

        #endregion //Props
    }
}
