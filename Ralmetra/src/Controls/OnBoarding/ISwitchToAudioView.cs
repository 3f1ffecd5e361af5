/*
 * Wrapper view that adds an IsTts flag to IViewWrapper.
 */
namespace Ralmetra.Controls.OnBoarding;

public interface ISwitchToAudioView : IViewWrapper
{
    bool IsTts { get; }
}
