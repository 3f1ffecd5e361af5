/*
 * A core connection that is also disposable and can retrieve DocMetadata for a given publication's
 * document content.
 */
using Ralmetra.Core.Comm.Client;
using Ralmetra.Core.Comm.Data.Metadata;
using Ralmetra.Mobile.Db.Publications.Models;
using System;

namespace Ralmetra.Mobile.Sync.Connection;

public interface IExtendedCoreConnection : ICoreConnection, IDisposable
{
    DocMetadata RetrieveDocumentContentMeta(IPublication publication);
}
