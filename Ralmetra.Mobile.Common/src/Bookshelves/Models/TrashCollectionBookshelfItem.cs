/*
 * Collection tile for the trash, filled in from the repository's Trash shelf when it is
 * constructed.
 */
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Localization;

namespace Ralmetra.Mobile.Common.Bookshelves.Models
{
    public class TrashCollectionBookshelfItem : CollectionBookshelfItem
    {
        public override BookshelfItemType ItemType
        {
            get
            {
                return BookshelfItemType.TrashCollection;
            }
        }

        /// <summary>
        /// An explicit count overrides the repository: passing 3 gives Count 3, while passing
        /// nothing uses Trash.Count. The repository is already available here because property
        /// initializers run before the constructor body.
        /// </summary>
        public TrashCollectionBookshelfItem(int? count = null)
        {
            var trashCollection = BookShelfRepository.Trash;
            Count = count ?? trashCollection.Count;
            Name = StringResources.shelf_trash;
            Id = trashCollection.Id;
            IsCustom = true;
            IsSelected = false;
        }
        private IBookShelfRepository BookShelfRepository
        {
            get;
        } = IoCContainer.Instance.Resolve<IBookShelfRepository>();
    }
}
