/*
 * Sort flags with one bit each from 2 to 256, and no member uses 1. [Flags] allows combinations,
 * for example NAME_ASC | DATE_CREATED_DESC = 36.
 */
using System;

namespace Ralmetra.Reader.Db.SearchExtension.UserItems {
	[Flags]
	public enum UserItemSortOrder {
		NONE = 0,

		NAME_DESC = 2,
		NAME_ASC = 4,
		BOOK_TITLE_DESC = 8,
		BOOK_TITLE_ASC = 16,
		DATE_CREATED_DESC = 32,
		DATE_CREATED_ASC = 64,
		POSITION_DESC = 128,
		POSITION_ASC = 256
	}
}
