/*
 * Callback signature that receives the document whose update has started.
 */
using Ralmetra.Reader.Db.Documents;

namespace Ralmetra.Reader.Sync.Events
{
    public delegate void UpdatingDocStarted(DocumentInfo doc);
}
