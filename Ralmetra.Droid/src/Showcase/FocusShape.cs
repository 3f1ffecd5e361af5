namespace Ralmetra.Droid.Showcase
{
    /// <summary>
    /// The shape of the cut-out around the view a hint points at.
    /// </summary>
    public enum FocusShape
    {
        Circle,
        Rectangle
    }
}
