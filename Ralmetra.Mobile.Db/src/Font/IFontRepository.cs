/*
 * Repository for font files and font items, which are matched by file path. It covers creation,
 * queryable listing, lookup by path, and removal of entries whose paths are not in a given set.
 */
using System.Collections.Generic;
using System.Linq;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Font.Models;
using Optional;
namespace Ralmetra.Mobile.Db.Font
{
	public interface IFontRepository : IRealmRepository
	{
		void Clear();

		IFontFile CreateFontFile(string filePath, long fileSize);

		IFontItem CreateFontItem(string filePath);

		/// <summary>
		/// Results are IQueryable, so callers can add query operators before the query runs.
		/// </summary>
		IQueryable<IFontFile> GetAllFontFiles();

		IQueryable<IFontItem> GetAllFontItems();

		Option<IFontFile> GetFontFileByPath(string filePath);

		Option<IFontItem> GetFontItemByPath(string filePath);

		void RemoveAllFontFilesWithoutPaths(IEnumerable<string> paths);

		void RemoveAllFontItemsWithoutPaths(IEnumerable<string> paths);

		void RemoveAllWithoutPaths(IEnumerable<string> paths);
	}
}
