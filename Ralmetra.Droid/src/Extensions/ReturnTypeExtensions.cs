/*
 * Maps a Xamarin.Forms ReturnType to the Android IME action shown on the soft keyboard's enter
 * key.
 */
namespace Ralmetra.Droid.Extensions
{
    #region Usings

    using System;
    using global::Android.Views.InputMethods;
    using Xamarin.Forms;

    #endregion

    public static class ReturnTypeExtensions
    {
        #region Methods

        public static ImeAction ToAndroidImeAction(this ReturnType returnType)
        {
            switch (returnType)
            {
                case ReturnType.Send:
                    return ImeAction.Send;
                case ReturnType.Next:
                    return ImeAction.Next;
                case ReturnType.Go:
                    return ImeAction.Go;
                case ReturnType.Search:
                    return ImeAction.Search;
                // Default and Done both map to ImeAction.Done.
                case ReturnType.Default:
                    return ImeAction.Done;
                case ReturnType.Done:
                    return ImeAction.Done;
                default:
                    // Any value not listed, such as an integer cast to the enum, throws rather
                    // than falling back to a default action.
                    throw new ArgumentOutOfRangeException(nameof(returnType), returnType, null);
            }
        }

        #endregion
    }
}
