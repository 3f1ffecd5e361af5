using System;

namespace Ralmetra.Mobile.Common.Comm
{
    /// <summary>
    /// A change of the account's unlimited (subscription) state, as the sync manager tells it after an update: whether
    /// the account had access before and has it now, and its brand before and after.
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
