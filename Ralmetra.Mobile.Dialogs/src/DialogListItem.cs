/*
 * Describes one entry of a list dialog: its position and shown text.
 */
using System;

namespace Ralmetra.Mobile.Dialogs
{
	public class DialogListItem
	{
		public int Index { get; set; }
		public string Content { get; set; }
	}
}
