/*
 * Settable record of the legacy configuration: folders, server address and port, user name and
 * password, vendor and device ids, locale, domain, user details and timestamps.
 */
using System;
using Ralmetra.Core.Comm;

namespace Ralmetra.Mobile.LegacyDB.Models.Settings
{
    public class ConfigDto
    {
        public string DocumentFolder { get; set; }
        /// <summary>
        /// LastSync and LastRunUtc are nullable DateTimeOffset values, so an unset time is null
        /// rather than a default date.
        /// </summary>
        public DateTimeOffset? LastSync { get; set; }
        /// <summary>
        /// Starts as string.Empty rather than null, unlike the other string properties here.
        /// </summary>
        public string UserName { get; set; } = string.Empty;
        public string ServerAddress { get; set; }
        /// <summary>
        /// ServerPort is kept as a string, not a number.
        /// </summary>
        public string ServerPort { get; set; }
        public string Password { get; set; }
        public string VendorId { get; set; }
        public string TempFolder { get; set; }
        public long DeviceId { get; set; }
        public string LanLocale { get; set; }
        public DateTimeOffset? LastRunUtc { get; set; }
        public Domain UserDomain { get; set; }
        public string RalmetraUserName { get; set; }
        public int NewWordsRead { get; set; }
        public string UserBrand { get; set; }
        public string Country { get; set; }
    }
}
