// Stand-in for Mono.Android's Android.Text.AfterTextChangedEventArgs: the text after a change.
using System;

namespace Android.Text
{
	public partial class AfterTextChangedEventArgs : EventArgs
	{
		public AfterTextChangedEventArgs(IEditable editable) { Editable = editable; }

		public IEditable Editable { get; }
	}
}
