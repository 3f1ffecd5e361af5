/*
 * Provides the two fixed UTC start dates that HelperUtilities adds second counts to. AltStartDate
 * is used only when a caller asks for it explicitly.
 */
using System;

namespace SharpPdb
{
    class Settings
    {
        internal class Default
        {
            public static DateTime BasicStartDate
            {
                get;
            } = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

            public static DateTime AltStartDate
            {
                get;
            } = new DateTime(1904, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        }
    }
}
