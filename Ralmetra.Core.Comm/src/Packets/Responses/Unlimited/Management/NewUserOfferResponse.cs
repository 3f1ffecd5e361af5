/*
 * Holds the offer shown to a new user: a promo image URL, bold text, normal text, additional text
 * and the number of trial days. Each value is stored in the inherited field map under a
 * ManagementData key. The reader constructor leaves all parsing to the base class.
 */
namespace Ralmetra.Core.Comm.Packets.Responses.Unlimited.Management {

    using System.IO;
    using Ralmetra.Core.Comm.Packets.Responses.Catalogue.New;

    public class NewUserOfferResponse : ACatalogueNewResponse {
        private enum PacketFields : ushort {
            PromoImageUrl = ManagementData.PROMO_IMAGE,
            MainBoldText = ManagementData.PROMO_TEXT_BOLD,
            MainText = ManagementData.PROMO_TEXT,
            AdditionalPromoText = ManagementData.ADDITIONAL_TEXT,
            TrialDays = ManagementData.TRIAL_DAYS,
        }

        public NewUserOfferResponse() {
            Type = (short)Enums.Commands.CATALOGUE_UNLMGMT_NEW_USER;
        }

        /// <summary>
        /// Passes the version number to the base class, then sets the same command code as the
        /// parameterless constructor.
        /// </summary>
        public NewUserOfferResponse(int ver) : base(ver) {
            Type = (short)Enums.Commands.CATALOGUE_UNLMGMT_NEW_USER;
        }

        public NewUserOfferResponse(BinaryReader reader) : base(reader) {
        }

        public string PromoImageUrl {
            get {
                return GetString(PacketFields.PromoImageUrl);
            }
            set {
                PutString(PacketFields.PromoImageUrl, value);
            }
        }

        public string MainBoldText {
            get {
                return GetString(PacketFields.MainBoldText);
            }
            set {
                PutString(PacketFields.MainBoldText, value);
            }
        }

        public string MainText {
            get {
                return GetString(PacketFields.MainText);
            }
            set {
                PutString(PacketFields.MainText, value);
            }
        }

        /// <summary>
        /// The trial length is stored as an int under the ManagementData.TRIAL_DAYS key.
        /// </summary>
        public int TrialDays {
            get {
                return GetInt(PacketFields.TrialDays);
            }
            set {
                PutInt(PacketFields.TrialDays, value);
            }
        }

        public string AdditionalPromoText {
            get {
                return GetString(PacketFields.AdditionalPromoText);
            }
            set {
                PutString(PacketFields.AdditionalPromoText, value);
            }
        }
    }
}
