/*
 * Finds a document's key either by document id or from its DocumentInfo, and deletes keys by id.
 */
namespace Ralmetra.Reader.Db.Documents
{
    internal interface IDocumentKeyMapping
    {
        DocumentKey KeyForDocumentId(long id);
        DocumentKey KeyForDocument(DocumentInfo doc);
        void delete(long id);
    }
}
