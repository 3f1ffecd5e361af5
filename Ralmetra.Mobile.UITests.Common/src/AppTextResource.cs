/*
 * Lists three app text keys: two success toasts and one no-search-result info.
 */
namespace Ralmetra.Mobile.UITests.Common;

public enum AppTextResource
{
    LoginSuccessToast,
    SignUpSuccessToast,
    NoSearchResultInfo
}
