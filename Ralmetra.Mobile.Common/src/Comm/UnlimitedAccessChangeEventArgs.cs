using System;

namespace Ralmetra.Mobile.Common.Comm
{
    /// <summary>
    /// A change of the subscription state: whether the account had access before and has it now,
    /// and the brand it belonged to before and belongs to now.
    /// </summary>
    public class UnlimitedAccessChangeEventArgs : EventArgs
    {
        public UnlimitedAccessChangeEventArgs(bool hadAccessBefore, bool hasAccess, string lastUserBrand, string currentUserBrand)
        {
            HadAccessBefore = hadAccessBefore;
            HasAccess = hasAccess;
            LastUserBrand = lastUserBrand;
            CurrentUserBrand = currentUserBrand;
        }

        public bool HadAccessBefore { get; }

        public bool HasAccess { get; }

        public string LastUserBrand { get; }

        public string CurrentUserBrand { get; }
    }
}
