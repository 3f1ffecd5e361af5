using System.Collections.Generic;

using Ralmetra.Reader.Db.Documents;

namespace Ralmetra.Reader.Db
{
    /// <summary>
    /// Represents objects capable of extracting lists of objects form Document databse.
    /// </summary>
    public interface IDbSearch
    {
        /// <summary>
        /// Finds the items matching the arguemnt.
        /// </summary>
        int TotalMatchingItems(SearchArgument arg, ItemType? type);

        /// <summary>
        /// Finds the applications without platform extensions.
        /// </summary>
        int TotalAppsExcludingExtensions(SearchArgument arg);

        /// <summary>
        /// Finds the documents in the given category.
        /// </summary>
        List<DocumentInfo> FindByCategory(CategoryInfo cat, ItemSortOrder sort, string pattern);

        /// <summary>
        /// Finds all the matching docments in the given category.
        /// </summary>
        int TotalMatchingDocuments(CategoryInfo cat, ItemSortOrder sort, string pattern);

        /// <summary>
        /// Seeks all versions matching the argument.
        /// </summary>
        List<VersionInfo> FindAll(SearchArgument arg);

        /// <summary>
        /// Seeks all book versions matching the argument.
        /// </summary>
        List<VersionInfo> FindBooks(SearchArgument arg);

        /// <summary>
        /// Seeks all paper versions matching the argument.
        /// </summary>
        List<VersionInfo> FindPapers(SearchArgument arg);

        /// <summary>
        /// Seeks all application versions matching the argument.
        /// </summary>
        List<VersionInfo> FindApplications(SearchArgument arg);

        /// <summary>
        /// Seeks all application versions matching the argument.
        /// </summary>
        List<VersionInfo> FindApplications(SearchArgument arg, bool omitPlatformExtensions);

        /// <summary>
        /// Sorts/reorder the given input using argument sorting.
        /// </summary>
        List<VersionInfo> Sort(SearchArgument arg, List<VersionInfo> result);
    }
}
