/*
 * Declares an orientation contract with the current viewport orientation, a stream of orientation
 * values, and calls to lock or force portrait.
 */
using System;

namespace Ralmetra.Mobile.UI;

public interface IAppOrientationService
{
    IObservable<ViewportOrientation> OrientationStream { get; }
    ViewportOrientation CurrentOrientation { get; }
    void LockOrientation(ViewportOrientation orientation);
    void ForcePhonePortrait();
    void ReleaseForcePhonePortrait();
}

public enum ViewportOrientation
{
    /// <summary>
    /// The explicit zero makes Portrait the default enum value.
    /// </summary>
    Portrait = 0,
    Landscape,
}
