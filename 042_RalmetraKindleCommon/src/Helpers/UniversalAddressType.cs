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
        /// <summary>Address of the page under the service's base address, e.g. https://host/kindle/catalogue.</summary>
        public static string ToUrl(this UniversalAddressType type, string baseAddress)
        {
            return new Uri(new Uri(baseAddress), type.ToPath()).ToString();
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
