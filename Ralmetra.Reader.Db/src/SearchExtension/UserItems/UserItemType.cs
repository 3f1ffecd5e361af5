/*
 * Item kind flags; ANY sets the low 16 bits, so it includes BOOKMARK, QUOTE and NOTE.
 */
using System;

namespace Ralmetra.Reader.Db.SearchExtension.UserItems {
	[Flags]
	public enum UserItemType {
		BOOKMARK = 2,
		QUOTE = 4,
		NOTE = 8,

		ANY = 0x0000ffff
	}
}
