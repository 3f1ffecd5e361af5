namespace Ralmetra.Mobile.Platform
{
    /// <summary>
    /// The device's short vibration that confirms a long press.
    /// </summary>
    public interface IHapticFeedbackService
    {
        void PerformLongPressFeedback();
    }
}
