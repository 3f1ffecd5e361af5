/*
 * Dictionary-based session request for the books to delete; its only field, the session id, is a
 * keyed string and gets no 32-character check here, unlike AbstractAuthRequest.
 */
using System.IO;

namespace Ralmetra.Core.Comm.Packets.Requests
{
	public sealed class BooksToDeleteRequest : AbstractDictionaryPacket, ISessionRequest
	{
		enum BooksToDeleteRequestFields : ushort
		{
			SessionId
		}

		public string SessionId
		{
			get { return GetString((ushort) BooksToDeleteRequestFields.SessionId); }
			set { PutString((ushort) BooksToDeleteRequestFields.SessionId, value); }
		}

		public BooksToDeleteRequest()
		{
			Type = (short)Enums.Commands.GET_BOOKS_TO_DELETE;
		}

		internal BooksToDeleteRequest(BinaryReader reader) : base(reader)
		{
		}
	}
}
