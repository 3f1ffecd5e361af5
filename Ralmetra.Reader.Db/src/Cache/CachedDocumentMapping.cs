/*
 * Implements IDocumentInfoMapping over the DocumentCache.Documents map while wrapping another
 * mapping that does the persistence. Reads are answered from the cache under the Documents lock,
 * except PlatformExtensions, which goes straight to the wrapped mapping. Each write changes the
 * cached documents first and then queues a lambda that repeats the same call on the wrapped
 * mapping.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ralmetra.Reader.Db.Documents;

namespace Ralmetra.Reader.Db.Cache
{
    internal class CachedDocumentMapping : IDocumentInfoMapping
    {
        private readonly IDocumentInfoMapping persistance;

        internal CachedDocumentMapping(IDocumentInfoMapping persistanceMapping)
        {
            persistance = persistanceMapping;
        }


        /// <summary>
        /// Returns the cached document or null; nothing is loaded from the wrapped mapping on a
        /// miss.
        /// </summary>
        public DocumentInfo getById(long id)
        {
            lock (DocumentCache.Documents)
            {
                if (DocumentCache.Documents.ContainsKey(id))
                    return DocumentCache.Documents[id];
                else
                    return null;
            }
        }


        /// <summary>
        /// Only positive ids count as custom documents. This enumerates while holding the
        /// Documents lock.
        /// </summary>
        public List<DocumentInfo> AllCustom
        {
            get
            {
                List<DocumentInfo> toret = new List<DocumentInfo>();

                lock (DocumentCache.Documents)
                {
                    foreach (var v in DocumentCache.Documents)
                    {
                        if (v.Value.Id > 0)
                            toret.Add(v.Value);
                    }
                }
                return toret;
            }
        }

        /// <summary>
        /// Not cached: every read asks the wrapped mapping.
        /// </summary>
        public List<DocumentInfo> PlatformExtensions
        {
            get
            {
                return persistance.PlatformExtensions;
            }
        }



        public void setAutoUpdateAll(bool autoUpdate)
        {
            lock (DocumentCache.Documents)
            {
                foreach (var v in DocumentCache.Documents)
                {
                    v.Value.AutoUpdate = autoUpdate;
                }
                DocumentCache.QueueDbUpdate(() =>
                {
                    persistance.setAutoUpdateAll(autoUpdate);
                });
            }
        }

        /// <summary>
        /// True only when every cached document has AutoUpdate set, and also true when the cache is
        /// empty.
        /// </summary>
        public bool IsAutoUpdateAll
        {
            get
            {
                lock (DocumentCache.Documents)
                {
                    foreach (var v in DocumentCache.Documents)
                    {
                        if (!v.Value.AutoUpdate)
                            return false;
                    }
                }
                return true;
            }
        }

        /// <summary>
        /// Only switches AutoUpdate on for the listed ids and leaves every other document
        /// unchanged; the queued lambda refers to the same list object the caller passed in.
        /// </summary>
        public void setAutoUpdateForGiven(List<long> idsToSet)
        {
            lock (DocumentCache.Documents)
            {
                foreach (var v in DocumentCache.Documents)
                {
                    // List.Contains is a linear scan, so the cost grows with the number of ids
                    // times the number of documents.
                    if (idsToSet.Contains(v.Value.Id))
                    {
                        v.Value.AutoUpdate = true;
                    }
                }
                DocumentCache.QueueDbUpdate(() =>
                {
                    persistance.setAutoUpdateForGiven(idsToSet);
                });
            }
        }

        public bool exists(long id)
        {
            return getById(id) != null;
        }

        /// <summary>
        /// The persistence delete is queued whether or not the id was in the cache.
        /// </summary>
        public void delete(long id)
        {
            lock (DocumentCache.Documents)
            {
                DocumentCache.Documents.Remove(id);
                DocumentCache.QueueDbUpdate(() =>
                {
                    persistance.delete(id);
                });
            }
        }
    }
}
