using Ralmetra.Mobile.Common.Events;

namespace Ralmetra.Shelf.Kindle
{
    /// <summary>
    /// A setup step's button as the page describes it (the step's title and the button's text,
    /// bound from their labels); passed as the command parameter, the view model reports the
    /// click with it.
    /// </summary>
    public class ActionButtonInfo : BindableObject, IActionButtonInfo
    {
        public static readonly BindableProperty ScreenTitleProperty =
            BindableProperty.Create(nameof(ScreenTitle), typeof(string), typeof(ActionButtonInfo), string.Empty);

        public static readonly BindableProperty ButtonTextProperty =
            BindableProperty.Create(nameof(ButtonText), typeof(string), typeof(ActionButtonInfo), string.Empty);

        public string ScreenTitle
        {
            get => (string)GetValue(ScreenTitleProperty);
            set => SetValue(ScreenTitleProperty, value);
        }

        public string ButtonText
        {
            get => (string)GetValue(ButtonTextProperty);
            set => SetValue(ButtonTextProperty, value);
        }

        public void PublishClickedEvent() =>
            AnalyticsEvents.KindleConfigureViewActionClicked.Publish(ScreenTitle ?? string.Empty, ButtonText ?? string.Empty);
    }
}
