namespace Ralmetra.Shelf.Kindle
{
    /// <summary>
    /// What a Kindle setup step shows besides its content: a progress indicator, an error panel.
    /// Immutable; the With* methods give a copy with one flag changed, and equal flags make equal
    /// states.
    /// </summary>
    public sealed record KindleViewState(bool ShowProgress, bool ShowError)
    {
        public static KindleViewState Default { get; } = new KindleViewState(false, false);

        public KindleViewState WithProgressState(bool showProgress) => this with { ShowProgress = showProgress };

        public KindleViewState WithErrorState(bool showError) => this with { ShowError = showError };
    }
}
