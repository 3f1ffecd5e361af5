/*
 * Container of public, mutable lists, all starting empty: shelf names and quote ids as strings,
 * and BookSyncId entries for ratings, positions and metadata.
 */
using System;
using System.Collections.Generic;

namespace Ralmetra.Core.Comm.Data.ListItems.CustomSync
{
    public class ImportData
    {
        public List<String> shelfNames = new List<String>();
        public List<String> quoteIds = new List<String>();
        public List<BookSyncId> ratings = new List<BookSyncId>();
        public List<BookSyncId> positions = new List<BookSyncId>();
        public List<BookSyncId> meta = new List<BookSyncId>();
    }
}
