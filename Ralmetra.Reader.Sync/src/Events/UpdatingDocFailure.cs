/*
 * Callback signature that receives the document whose update failed.
 */
using Ralmetra.Reader.Db.Documents;

namespace Ralmetra.Reader.Sync.Events
{
    public delegate void UpdatingDocFailure(DocumentInfo doc);
}
