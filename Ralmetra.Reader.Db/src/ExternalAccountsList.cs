namespace Ralmetra.Reader.Db
{
    using System.Collections.Generic;
    /// <summary>
    /// Holds external accounts in Accounts and leaves storage-specific Save and DeleteAll to
    /// subclasses.
    /// </summary>
    public abstract class ExternalAccountsList
    {
        public abstract void Save();
        public abstract void DeleteAll();
        public List<ExternalAccount> Accounts { get; set; }
    }
}
