/*
 * Serves and edits the cached content entries of document versions in DocumentCache.Content, an
 * outer map from version id to an inner map keyed by each entry's order number. Every method takes
 * the Content lock and then the Versions lock, always in that order. Readers return a new list, or
 * a single cached ContentInfo or null. Writers change the cache at once and hand the caller's
 * persistAction to DocumentCache.QueueDbUpdate, so the database step is supplied by the caller.
 */
using System;
using System.Collections.Generic;
using Ralmetra.Reader.Db.Documents;


namespace Ralmetra.Reader.Db.Cache
{
    internal class CachedContentMapping
    {
        /// <summary>
        /// The list is new, so callers may change it, but its items are the cached ContentInfo
        /// objects themselves; SetDownloadedAll and SetDownloadedNone rely on that to update the
        /// cache through it. An unknown id yields an empty list, not null.
        /// </summary>
        internal List<ContentInfo> GetContent(long id)
        {
            List<ContentInfo> toret = new List<ContentInfo>();

            lock (DocumentCache.Content)
                lock (DocumentCache.Versions)
                {
                    if (DocumentCache.Content.ContainsKey(id))
                    {
                        ContentInfo[] list = new ContentInfo[DocumentCache.Content[id].Count];
                        DocumentCache.Content[id].Values.CopyTo(list, 0);

                        toret.AddRange(list);
                    }
                }
            return toret;
        }

        /// <summary>
        /// Same lookup as GetContent(long), keeping only entries whose ContentType equals type
        /// exactly; an unknown id or no match gives an empty list.
        /// </summary>
        internal List<ContentInfo> GetContent(long id, ContentType type)
        {
            List<ContentInfo> toret = new List<ContentInfo>();

            lock (DocumentCache.Content)
                lock (DocumentCache.Versions)
                {
                    if (DocumentCache.Content.ContainsKey(id))
                    {
                        ContentInfo[] list = new ContentInfo[DocumentCache.Content[id].Count];
                        DocumentCache.Content[id].Values.CopyTo(list, 0);

                        foreach (ContentInfo ci in list)
                            if (ci.ContentType == type)
                                toret.Add(ci);
                    }
                }
            return toret;
        }

        /// <summary>
        /// Looks the entry up directly by its order key within version id, returning null if either
        /// the version or that order is absent.
        /// </summary>
        internal ContentInfo GetContentByOrder(int order, long id)
        {
            lock (DocumentCache.Content)
                lock (DocumentCache.Versions)
                {
                    if (DocumentCache.Content.ContainsKey(id))
                    {
                        if (DocumentCache.Content[id].ContainsKey(order))
                            return DocumentCache.Content[id][order];
                    }
                }
            return null;
        }

        /// <summary>
        /// Compares file names case-insensitively by lowering both sides, so "Cover.JPG" matches
        /// "cover.jpg"; returns the first match met while enumerating the inner map, or null.
        /// </summary>
        internal ContentInfo GetContentByFilename(string name, long id)
        {
            lock (DocumentCache.Content)
                lock (DocumentCache.Versions)
                {
                    if (DocumentCache.Content.ContainsKey(id))
                    {
                        foreach (KeyValuePair<int, ContentInfo> kvp in DocumentCache.Content[id])
                        {
                            if (kvp.Value.Filename.ToLower().Equals(name.ToLower()))
                                return kvp.Value;
                        }
                    }
                }
            return null;
        }

        /// <summary>
        /// Drops all content entries of the version at once; persistAction is queued only when the
        /// version was present, so clearing an unknown id does nothing.
        /// </summary>
        internal void ClearContent(long id, Action persistAction)
        {
            lock (DocumentCache.Content)
                lock (DocumentCache.Versions)
                {
                    if (DocumentCache.Content.ContainsKey(id))
                    {
                        DocumentCache.Content.Remove(id);
                        DocumentCache.QueueDbUpdate(persistAction);
                    }
                }
        }

        internal void DeleteContent(ContentInfo ci, Action persistAction)
        {
            lock (DocumentCache.Content)
                lock (DocumentCache.Versions)
                {
                    // The outer key comes from the entry's own version and the inner key from its
                    // Order, so both must still hold the values the entry was cached under.
                    long id = ci.Version.Id;

                    if (
                        DocumentCache.Content.ContainsKey(id) && DocumentCache.Content
                        [id].ContainsKey(ci.Order)
                        )
                    {
                        DocumentCache.Content[id].Remove(ci.Order);
                        DocumentCache.QueueDbUpdate(persistAction);
                    }


                }
        }

        /// <summary>
        /// Matches an entry whose stored MD5Hash has the same length and the same bytes as hash;
        /// entries with no stored hash are skipped, and the first match is returned, or null.
        /// </summary>
        internal ContentInfo GetContentByHash(byte[] hash, long id)
        {
            lock (DocumentCache.Content)
                lock (DocumentCache.Versions)
                {
                    if (DocumentCache.Content.ContainsKey(id))
                    {
                        foreach (KeyValuePair<int, ContentInfo> kvp in DocumentCache.Content[id])
                        {
                            var h = kvp.Value.MD5Hash;
                            if (h != null && h.Length == hash.Length)
                            {
                                bool found = true;

                                for (int i = 0; i < h.Length; i++)
                                {
                                    if (h[i] != hash[i])
                                    {
                                        found = false;
                                        break;
                                    }
                                }
                                if (found)
                                    return kvp.Value;
                            }
                        }
                    }
                }
            return null;
        }

        /// <summary>
        /// Marks each content entry of the version fully downloaded by setting DownloadedSize to
        /// Size. GetContent takes the same locks again while they are held here; C# lock is
        /// re-entrant on one thread, so this does not block. persistAction is queued even when the
        /// version has no content.
        /// </summary>
        internal void SetDownloadedAll(VersionInfo version, Action persistAction)
        {
            lock (DocumentCache.Content)
                lock (DocumentCache.Versions)
                {
                    foreach (ContentInfo ci in GetContent(version.Id))
                        ci.DownloadedSize = ci.Size;

                    DocumentCache.QueueDbUpdate(persistAction);
                }
        }

        /// <summary>
        /// Counterpart of SetDownloadedAll that resets DownloadedSize to 0 on each entry, queuing
        /// persistAction in every case.
        /// </summary>
        internal void SetDownloadedNone(VersionInfo version, Action persistAction)
        {
            lock (DocumentCache.Content)
                lock (DocumentCache.Versions)
                {
                    foreach (ContentInfo ci in GetContent(version.Id))
                        ci.DownloadedSize = 0;

                    DocumentCache.QueueDbUpdate(persistAction);
                }
        }
    }
}
