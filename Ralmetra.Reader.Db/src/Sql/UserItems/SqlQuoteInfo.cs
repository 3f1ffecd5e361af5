/*
 * Represents a quote stored as a Text_Fragment row whose is_bookmark flag is 0, the flag that
 * every SqlQuoteMapping query filters on.
 */
using System;
using System.Data;

using Ralmetra.Core.Utils.Diag;

using Ralmetra.Reader.Db.UserItems;

namespace Ralmetra.Reader.Db.Sql.UserItems
{
	class SqlQuoteInfo : ASqlDocumentLinkedItem, IQuote
	{

		private SqlQuoteInfo() : base() {}

		public SqlQuoteInfo(Db.Documents.VersionInfo docVer, string guid) : base(docVer, guid) 
		{
			// New quotes take their Facebook sync choice from the current sync settings.
			this.SyncWithFacebook = SqlConfig.Instance.SyncSettings.SyncFacebook;
		}

		internal SqlQuoteInfo(IDataReader reader) : base(reader) { }
			
		#region IQuote Members

		/// <summary>
		/// Quotes have no name: reads give null, and assignments are dropped with a warning for
		/// nonempty values.
		/// </summary>
		public override string Name
		{
			get
			{
				return null;
			}
			set
			{
				if (!String.IsNullOrEmpty(value))
					Log.Warning(this, "settings quote name to nonempty value: {0}", value);
			}
		}

		#endregion

		/// <summary>
		/// base.save runs first. The update then sets is_bookmark to 0 on the row with this Id,
		/// which keeps the quote visible to SqlQuoteMapping.
		/// </summary>
		public override void save()
		{
			base.save();

			IDbCommand comm = SqlDocDb.Instance.getCommand();
			comm.CommandText = @"UPDATE Text_Fragment
                                 SET is_bookmark = 0
                                 WHERE id = :id;";
			comm.Parameters.Add(SqlDocDb.Instance.getParameter(":id", Id));
			comm.ExecuteNonQuery();
		}
	}
}
