/*
 * Callback signature that receives the document whose update succeeded.
 */
using Ralmetra.Reader.Db.Documents;

namespace Ralmetra.Reader.Sync.Events
{
    public delegate void UpdatingDocSuccess(DocumentInfo doc);
}
