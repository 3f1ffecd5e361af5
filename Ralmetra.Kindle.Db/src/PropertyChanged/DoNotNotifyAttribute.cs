/*
 * An empty attribute in the PropertyChanged namespace. Applying it only marks a member; it holds
 * no data or logic.
 */
namespace PropertyChanged
{
    using System;

    sealed class DoNotNotifyAttribute : Attribute
    {
        public DoNotNotifyAttribute()
        {
        }
    }
}
