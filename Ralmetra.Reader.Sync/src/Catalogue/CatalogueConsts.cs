/*
 * Supplies catalogue endpoints: host and port come from Config.Instance when set, else the release
 * host constant and the factory's default port of 80. Both are read on each access, so
 * configuration changes apply to the next request.
 */
using Ralmetra.Reader.Db;

namespace Ralmetra.Reader.Sync.Catalogue
{
	public static class CatalogueConsts
	{
		public const string CATALOGUE_HOST_DEV = "staging.bookstore.example";
		public const string CATALOGUE_HOST_REL = "api.bookstore.example";

		#region CatalogueHostOnly

		public static string CatalogueHostOnly { get; set; }

		#endregion

		#region CatalogueHost

		public static string CatalogueHost
		{
			get { return Config.Instance.CatalogueHost ?? CATALOGUE_HOST_REL; }
		}
 
		#endregion

		#region CataloguePort

		public static int CataloguePort
		{
			get { return Config.Instance.CataloguePort ?? CatalogueConnectionFactory.DefaultCataloguePort; }
		}

		#endregion

		internal const string CATALOGUE_SEARCH_WILDCARD = "*";

	}
}
