/*
 * Reply to an account deletion request, with a status code and an optional message under two
 * private store keys.
 */
using System.IO;

namespace Ralmetra.Core.Comm.Packets.Responses.Catalogue.New
{
	public class DeleteAccountResponse : ACatalogueNewResponse
	{
		/// <summary>
		/// Explicit values are the codes on the wire, so they must not be renumbered.
		/// </summary>
		public enum DeleteStatus
		{
         Ok = 0,
         UserNotFound = 3,
         UnlimitedStatusBlocksRemoval = 4,
         DepositMoneyPresent = 5,
         ContentProviderAccount = 6,
         DeletePossible = 7,
         DeleteGlobalNotPossible = 8,
         DeleteNotPossible = 11,
         AnonymiseNotPossible = 13,
         LibraryOwnerAccount = 14,
		}

		private enum Fields
		{
			Message = 0,
			Status = 1
		}

		public DeleteAccountResponse.DeleteStatus Status 
		{ 
			get 
			{ 
				// A missing status reads as AnonymiseNotPossible rather than Ok.
				return (DeleteStatus) this.GetInt( (ushort)Fields.Status, (int) DeleteStatus.AnonymiseNotPossible );
			}
			set
			{
				this.PutInt( (ushort)Fields.Status, (int) value );
			}
		}

		public string Message
		{
			get
			{
				return this.GetString( (ushort)Fields.Message );
			}
			set
			{
				this.PutString( (ushort)Fields.Message, value );
			}
		}

		public DeleteAccountResponse()
		{
			this.Type = CatalogueResponsesTypes.DELETE_ACCOUNT_RESPONSE;
		}

		internal DeleteAccountResponse(BinaryReader reader)
			: base(reader)
		{
			// Type is set again after base(reader) has parsed the stream.
			this.Type = CatalogueResponsesTypes.DELETE_ACCOUNT_RESPONSE;
		}
	}
}
