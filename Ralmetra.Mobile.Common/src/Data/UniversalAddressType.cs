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

    public static class UniversalAddressTypeExtensions
    {
        /// <summary>
        /// Path of the page under the catalogue address, without a leading slash
        /// (https://{address}/{part}).
        /// </summary>
        public static string ToUriPart(this UniversalAddressType type)
        {
            switch (type)
            {
                case UniversalAddressType.Catalogue: return "catalogue";
                case UniversalAddressType.Regulations: return "regulations";
                case UniversalAddressType.ForgotPassword: return "forgot-password";
                case UniversalAddressType.LoginOrRedirect: return "login";
                default: throw new System.ArgumentOutOfRangeException(nameof(type));
            }
        }
    }
}
