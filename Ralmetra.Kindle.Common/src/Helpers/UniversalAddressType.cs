using System;

namespace Ralmetra.Kindle.Common.Helpers
{
    /// <summary>Pages of the service's web site that the desktop program links to.</summary>
    public enum UniversalAddressType
    {
        AccountRegister,
        ForgetPassword,
        KindleCatalogue,
        KindleLandingPage
    }

    public static class UniversalAddressTypeExtensions
    {
        /// <summary>
        /// Address of the page under the service's base address, e.g. https://host/kindle/catalogue.
        /// The base address is a URL, or a host as the resolver names it (the site is then on https).
        /// </summary>
        public static string ToUrl(this UniversalAddressType type, string baseAddress)
        {
            var root = baseAddress.Contains("://") ? baseAddress : "https://" + baseAddress;
            return new Uri(new Uri(root), type.ToPath()).ToString();
        }

        private static string ToPath(this UniversalAddressType type)
        {
            switch (type)
            {
                case UniversalAddressType.AccountRegister: return "register";
                case UniversalAddressType.ForgetPassword: return "forgot-password";
                case UniversalAddressType.KindleCatalogue: return "kindle/catalogue";
                case UniversalAddressType.KindleLandingPage: return "kindle";
                default: throw new ArgumentOutOfRangeException(nameof(type));
            }
        }
    }
}
