namespace Ralmetra.Mobile.Dialogs.Android
{
    /// <summary>
    /// A list dialog row that may show an Android drawable beside its text.
    /// </summary>
    public interface IAndroidDialogListItem
    {
        int? IconResource { get; }
    }
}
