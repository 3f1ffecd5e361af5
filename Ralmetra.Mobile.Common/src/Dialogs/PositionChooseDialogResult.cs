namespace Ralmetra.Mobile.Common.Dialogs
{
    /// <summary>
    /// SelectedIndex is the position of the chosen item in the items given to the dialog.
    /// </summary>
    public class PositionChooseDialogResult
    {
        public PositionChooseDialogResult(int selectedIndex)
        {
            SelectedIndex = selectedIndex;
        }

        public int SelectedIndex { get; }
    }
}
