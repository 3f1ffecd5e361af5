/*
 * Forwards item and document searches to one shared search engine, so callers reach every query
 * through static methods instead of holding an engine themselves. Each method passes its arguments
 * unchanged to the CachedSearch created when the class is first used and returns that engine's
 * result. Counting, finding and sorting therefore all go through the same engine instance.
 */
namespace Ralmetra.Reader.Db
{
    using System;
    using System.Collections.Generic;

    using Ralmetra.Reader.Db.Cache;
    using Ralmetra.Reader.Db.SearchExtension.UserItems;

    public static class ItemSearch
    {
        /// <summary>
        /// This is the single engine behind every static method, and being static readonly it is
        /// never replaced after type initialization.
        /// </summary>
        private static readonly IDbSearch searchEngine = new CachedSearch();

        public static int TotalMatchingItems( SearchArgument arg, ItemType? type = null )
        {
            return searchEngine.TotalMatchingItems( arg, type );
        }

        public static int TotalAppsExcludingExtensions( SearchArgument arg )
        {
            return searchEngine.TotalAppsExcludingExtensions( arg );
        }

        public static List<Documents.DocumentInfo> FindByCategory( Documents.CategoryInfo cat, ItemSortOrder sort, String pattern )
        {
            return searchEngine.FindByCategory( cat, sort, pattern );
        }

        public static int TotalMatchingDocuments( Documents.CategoryInfo cat, ItemSortOrder sort, String pattern )
        {
            return searchEngine.TotalMatchingDocuments( cat, sort, pattern );
        }

        /// <summary>Wyszukiwa dokumenty według wskazanego argumentu.</summary>
        public static List<Documents.VersionInfo> FindAll( SearchArgument arg )
        {
            return searchEngine.FindAll( arg );
        }

        /// <summary>Zwraca książki pasujące do argumentu.</summary>
        public static List<Documents.VersionInfo> FindBooks( SearchArgument arg )
        {
            return searchEngine.FindBooks( arg );
        }

        public static List<Documents.VersionInfo> FindPapers( SearchArgument arg )
        {
            return searchEngine.FindPapers( arg );
        }

        /// <summary>Zwraca wszystkie aplikacje</summary>
        public static List<Documents.VersionInfo> FindApplications( SearchArgument arg )
        {
            return searchEngine.FindApplications( arg );
        }


        /// <summary>Zwraca wszystkie aplikacje. Dodatkowo można odfiltrować PlatformExtensions (jeżeli chodzi o tryb wyświetlania Applications).</summary>        
        public static List<Documents.VersionInfo> FindApplications( SearchArgument arg, Boolean omitPlatformExtensions )
        {
            return searchEngine.FindApplications( arg, omitPlatformExtensions );
        }

        /// <summary>
        /// Hands an already fetched result list to the engine to be ordered by the criteria in arg.
        /// The returned list comes from the engine, so callers should use it rather than assume
        /// result was reordered in place.
        /// </summary>
        public static List<Documents.VersionInfo> Sort( SearchArgument arg, List<Documents.VersionInfo> result )
        {
            return searchEngine.Sort( arg, result );
        }
    }
}
