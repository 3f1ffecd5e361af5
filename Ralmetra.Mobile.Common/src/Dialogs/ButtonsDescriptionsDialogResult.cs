namespace Ralmetra.Mobile.Common.Dialogs
{
    /// <summary>
    /// SelectedIndex is the position of the tapped button in the items given to the dialog.
    /// </summary>
    public class ButtonsDescriptionsDialogResult
    {
        public ButtonsDescriptionsDialogResult(bool cancelled, int selectedIndex, bool isCheckBoxChecked)
        {
            Cancelled = cancelled;
            SelectedIndex = selectedIndex;
            IsCheckBoxChecked = isCheckBoxChecked;
        }

        public bool Cancelled { get; }

        public int SelectedIndex { get; }

        public bool IsCheckBoxChecked { get; }
    }
}
