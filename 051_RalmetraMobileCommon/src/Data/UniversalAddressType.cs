namespace Ralmetra.Mobile.Common.Data
{
    /// <summary>
    /// Pages of the store site that the app opens by a path under the catalogue address.
    /// </summary>
    public enum UniversalAddressType
    {
        Catalogue,
        Regulations,
        ForgotPassword,
        LoginOrRedirect,
    }
}
