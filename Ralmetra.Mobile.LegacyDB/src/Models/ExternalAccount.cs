/*
 * Read-only account record whose Id is the string form of its Domain, which lets it serve as an
 * IItemWithId.
 */
using Ralmetra.Core.Comm;

namespace Ralmetra.Mobile.LegacyDB.Models
{
    public class ExternalAccount : IItemWithId
    {
        private string _userName;
        private Domain _domain;
        private string _authToken;

        public string Id
        {
            // Because Id comes from Domain, two accounts with the same Domain share one Id.
            get { return Domain.ToString(); }
        }

        public string Username
        {
            get { return _userName; }
        }

        public Domain Domain
        {
            get { return _domain; }
        }

        public string AuthToken
        {
            get { return _authToken; }
        }
    }
}
