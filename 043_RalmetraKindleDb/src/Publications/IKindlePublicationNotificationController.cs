using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Ralmetra.Core.Comm.Client.Connection;
using Ralmetra.Core.Comm.Data.Notifications;
using Ralmetra.Core.Comm.Packets.Notifications.Library.Publication;
using Ralmetra.Core.Comm.Packets.Notifications.Library.Publication.Registry;
using Ralmetra.Core.Comm.Packets.Notifications.Library.Publication.State;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Core.Utils.Client.Notifications;

namespace Ralmetra.Kindle.Db.Publications;

/// <summary>
/// Started once at startup so publication changes can be pushed into the local database.
/// </summary>
public interface IKindlePublicationNotificationController
{
    void Init();
}
