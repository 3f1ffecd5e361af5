namespace Ralmetra.Controls;

/// <summary>
/// The bookshelf's collections as a list (one row each, then the trash row).
/// </summary>
public class BookshelfCollectionListView : FastListView
{
}

/// <summary>
/// The bookshelf's collections as a grid (one cell each, then the trash cell).
/// </summary>
public class BookshelfCollectionGridView : FastGridView
{
}

/// <summary>
/// The bookshelf's publications as a list.
/// </summary>
public class BookshelfPublicationListView : FastListView
{
}

/// <summary>
/// The bookshelf's publications as a grid.
/// </summary>
public class BookshelfPublicationGridView : FastGridView
{
}

/// <summary>
/// The collections to choose one from, as a list.
/// </summary>
public class ChooseCollectionListView : FastListView
{
}

/// <summary>
/// The collections to choose one from, as a grid.
/// </summary>
public class ChooseCollectionGridView : FastGridView
{
}

/// <summary>
/// The Kindle shelf's publications as a list.
/// </summary>
public class KindleBookshelfPublicationListView : FastListView
{
}

/// <summary>
/// The Kindle shelf's publications as a grid.
/// </summary>
public class KindleBookshelfPublicationGridView : FastGridView
{
}

/// <summary>
/// The publications of a collection (or the trash) as a list.
/// </summary>
public class CollectionDetailsPublicationListView : FastListView
{
}

/// <summary>
/// The publications of a collection (or the trash) as a grid.
/// </summary>
public class CollectionDetailsPublicationGridView : FastGridView
{
}
