using System;
using Optional;
using Ralmetra.Kindle.Common.Data;

namespace Ralmetra.Kindle.Common.Db
{
    /// <summary>The program's settings and run dates kept in the database.</summary>
    public interface IApplication
    {
        DateTime? LastRunDate { get; set; }
        DateTime? LastSyncDate { get; set; }
        string ClientId { get; set; }
        bool IsAutoStart { get; set; }
        bool IsAutoSync { get; set; }
        bool IsAutoUpdate { get; set; }
        bool IsLoadAllBooks { get; set; }
        bool IsFirstLaunch { get; set; }
        string BaseAddress { get; set; }
        string ServerAddress { get; set; }
        string CountryIsoCode { get; set; }
        Option<Country> Country { get; set; }
    }
}
