/*
 * Contract for a publication notification controller; its only operation is Init.
 */
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Core.Utils.Client.Extensions;

namespace Ralmetra.Kindle.Db.Publications;

public interface IKindlePublicationNotificationController
{
    void Init();
}
