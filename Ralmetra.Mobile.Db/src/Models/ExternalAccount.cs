/*
 * Stores an external account in Realm: a user name, a required auth token and a domain saved as an
 * int. Each record is keyed by a GUID string created when the object is built. Id parses that
 * string on first read and keeps the result. A change to the stored int is passed on as a change
 * to Domain, which is computed from it.
 */
using System;
using Ralmetra.Core.Comm;
using Optional;
using Realms;

namespace Ralmetra.Mobile.Db.Models
{
    public class ExternalAccount : RealmObject, IExternalAccount, IPersistedItem
    {
        [PrimaryKey]
        public string LocalIdValue { get; set; } = Guid.NewGuid().ToString();

        private Option<Guid> _localId = Option.None<Guid>();

        public Guid Id
        {
            get
            {
                // A null key gives Guid.Empty. A key that is not a GUID string makes Guid.Parse
                // throw FormatException.
                if (_localId.ValueOr(Guid.Empty) == Guid.Empty)
                {
                    _localId = LocalIdValue.SomeNotNull().Map(Guid.Parse);
                }

                return _localId.ValueOr(Guid.Empty);
            }
        }

        [Required]
        public string UserName { get; set; }

        [Indexed]
        public int DomainValue { get; set; }

        public Domain Domain => (Domain)this.DomainValue;

        [Required]
        public string AuthToken { get; set; }

        protected override void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);

            // Domain is computed, so Realm reports changes only for DomainValue. Raising this
            // extra notice lets bindings on Domain refresh.
            if (propertyName == nameof(DomainValue))
            {
                this.RaisePropertyChanged(nameof(Domain));
            }
        }

        public override string ToString() => $"[{nameof(Domain)}: {Domain}, {nameof(UserName)}: {UserName}]";
    }
}
