using Microsoft.Maui.Controls;

namespace Ralmetra.Extensions
{
    /// <summary>
    /// Whether an activity indicator shows a still ring instead of spinning (for screens, such as
    /// e-ink ones, that show no animation well): the attached property DisableAnimation.
    /// </summary>
    public static class ActivityIndicatorExtensions
    {
        public static readonly BindableProperty DisableAnimationProperty =
            BindableProperty.CreateAttached("DisableAnimation", typeof(bool), typeof(ActivityIndicatorExtensions), false);

        public static bool GetDisableAnimation(this ActivityIndicator indicator) => (bool)indicator.GetValue(DisableAnimationProperty);

        public static void SetDisableAnimation(this ActivityIndicator indicator, bool value) => indicator.SetValue(DisableAnimationProperty, value);
    }
}
