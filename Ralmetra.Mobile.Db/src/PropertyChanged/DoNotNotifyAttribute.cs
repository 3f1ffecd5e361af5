/*
 * Declares the marker attribute in the PropertyChanged namespace that PropertyChanged.Fody uses to
 * leave a member out of woven change notifications.
 */
using System;
namespace PropertyChanged
{
	internal sealed class DoNotNotifyAttribute : Attribute
	{
		public DoNotNotifyAttribute()
		{
		}
	}
}
