/*
 * Deletes a content info entry or removes a file by name.
 */
namespace Ralmetra.Mobile.Common.Publication
{
    public interface IDocsWrapper
    {
        void Delete(IContentInfoWrapper contentInfo);

        void Remove(string fileName);
    }
}
