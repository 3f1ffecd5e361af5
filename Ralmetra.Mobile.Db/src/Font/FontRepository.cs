/*
 * Stores and queries FontFile and FontItem records in a Realm through the RealmRepository base,
 * looking them up by file path. Each create method adds one record inside a Write call and returns
 * the same instance it added. Path lookups return the first match or None. RemoveAllWithoutPaths
 * prunes both record types so that only entries whose path appears in the given list remain, with
 * one Write per type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Font.Models;
using Optional.Collections;
using Realms;
using static Ralmetra.Core.Utils.Client.Extensions.EnumerableExtensions;

namespace Ralmetra.Mobile.Db.Font
{
    internal class FontRepository : RealmRepository, IFontRepository
    {
        public FontRepository(Realm realm) : base(realm)
        {
        }

        public void Clear()
        {
            // Both record types are removed inside a single Write call.
            Write(() =>
            {
                Realm.RemoveAll<FontFile>();
                Realm.RemoveAll<FontItem>();
            });
        }

        /// <summary>
        /// Nothing checks for an existing record with the same path, so repeated calls add more
        /// records. The path lookups below then return only the first match.
        /// </summary>
        public IFontFile CreateFontFile(string filePath, long fileSize)
        {
            var fontFile = new FontFile
            {
                FilePath = filePath,
                FileSize = fileSize
            };

            Write(() => { Realm.Add(fontFile); });
            return fontFile;
        }

        public IFontItem CreateFontItem(string filePath)
        {
            var fontItem = new FontItem
            {
                FilePath = filePath
            };

            Write(() => { Realm.Add(fontItem); });

            return fontItem;
        }

        public IQueryable<IFontFile> GetAllFontFiles()
            => Realm.All<FontFile>();

        public IQueryable<IFontItem> GetAllFontItems()
            => Realm.All<FontItem>();

        /// <summary>
        /// FirstOrNone yields None when no record has that path. Map only converts the concrete
        /// type to the interface.
        /// </summary>
        public Optional.Option<IFontFile> GetFontFileByPath(string filePath)
            => Realm.All<FontFile>().Where(ff => ff.FilePath == filePath).FirstOrNone().Map<IFontFile>(ff => ff);

        public Optional.Option<IFontItem> GetFontItemByPath(string filePath)
            => Realm.All<FontItem>().Where(fi => fi.FilePath == filePath).FirstOrNone().Map<IFontItem>(fi => fi);

        /// <summary>
        /// ToList copies the results first, so records are removed while iterating a plain list
        /// rather than the live query. Every record whose path is absent from paths is removed, so
        /// an empty paths removes all of them. paths is not null-checked here and is searched once
        /// per record.
        /// </summary>
        public void RemoveAllFontFilesWithoutPaths(IEnumerable<string> paths)
        {
            Write(() =>
            {
                Realm.All<FontFile>()
                    .ToList()
                    .Where(ff => !paths.Contains(ff.FilePath))
                    .ForEach(ff => Realm.Remove(ff));
            });
        }

        /// <summary>
        /// Same pruning as for font files, applied to font items.
        /// </summary>
        public void RemoveAllFontItemsWithoutPaths(IEnumerable<string> paths)
        {
            Write(() =>
            {
                Realm.All<FontItem>()
                    .ToList()
                    .Where(fi => !paths.Contains(fi.FilePath))
                    .ForEach(fi => Realm.Remove(fi));
            });
        }

        public void RemoveAllWithoutPaths(IEnumerable<string> paths)
        {
            if (paths == null)
            {
                throw new ArgumentNullException(nameof(paths));
            }

            // Materialized once so both passes see the same paths and a lazy sequence is not
            // enumerated again for every record.
            var enumerablePaths = paths.ToList();

            RemoveAllFontFilesWithoutPaths(enumerablePaths);
            RemoveAllFontItemsWithoutPaths(enumerablePaths);
        }
    }
}
