namespace Ralmetra.Kindle.Reporting.Model.Data
{
    /// <summary>Actions the views report for a window: shown, and a user's click in it.</summary>
    public static class ReportAction
    {
        public const string Shown = "show";
        public const string Interaction = "interaction";
    }
}
