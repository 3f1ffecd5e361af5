/*
 * Result of IPublication.CheckLicenseState; Valid is zero, so a default value reads as Valid.
 */
namespace Ralmetra.Mobile.Db.Publications
{
    public enum PublicationLicenseState
    {
        Valid = 0,
        NotAvailableForDownload = 1,
        Expired = 2,
    }
}
