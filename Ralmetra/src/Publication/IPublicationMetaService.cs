/*
 * Marks a publication, identified by its id, as read or unread.
 */
namespace Ralmetra.Publication
{
    public interface IPublicationMetaService
    {
        void MarkAsRead(Guid publicationId);
        void MarkAsUnread(Guid publicationId);
    }
}
