/*
 * Derives a publication directory name from a list item's Id: the Id's bytes, in BitConverter's
 * platform byte order, are MD5-hashed and written as 32 lowercase hex characters without dashes.
 */
using System;
using System.Security.Cryptography;
using Ralmetra.Core.Comm.Data.ListItems;

namespace Ralmetra.Kindle.Sync.Extensions
{
    public static class AbstractListItemExtensions
    {
        public static string GetPublicationDirectoryName(this AbstractListItem listItem)
        {
            if (listItem == null)
            {
                throw new ArgumentNullException(nameof(listItem));
            }

            byte[] dataToHash = BitConverter.GetBytes(listItem.Id);
            return BitConverter.ToString(MD5.Create().ComputeHash(dataToHash)).Replace("-", string.Empty).ToLower();
        }
    }
}
