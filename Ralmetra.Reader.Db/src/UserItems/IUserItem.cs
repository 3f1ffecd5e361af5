/*
 * Common user item members: id, guid, name, text, creation date and save. UniqueId is re-declared
 * with new, hiding the inherited one.
 */
using System;

namespace Ralmetra.Reader.Db.UserItems {
	public interface IUserItem : ISynchronizableItem {
		DateTime CreationDate { get; }
		string Guid { get; }
		long Id { get; }
		string Name { set; get; }
		string Text { set; get; }
	    new string UniqueId { get; }

		void save();
	}
}
