using System;
using Ralmetra.Kindle.Db.DataAccess;
using Realms;

namespace Ralmetra.Kindle.Db.Publications.Model;

/// <summary>
/// When a publication (by remote id) was last copied onto the Kindle.
/// </summary>
[Preserve(AllMembers = true)]
public class KindlePublicationTransfer : RealmObject, IKindlePublicationTransfer
{
    [PrimaryKey]
    public string LocalIdValue { get; set; } = Guid.NewGuid().ToString();

    public Guid LocalId => Guid.Parse(LocalIdValue);

    [Indexed]
    public long RemoteId { get; set; }

    public DateTimeOffset LastTransferDate { get; set; }

    public void UpdateLastTransferDate(DateTimeOffset newDate) => this.WriteIfManaged(() => LastTransferDate = newDate);
}
