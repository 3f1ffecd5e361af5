namespace Ralmetra.Mobile.Common.Dialogs
{
    /// <summary>
    /// One button of a buttons-with-descriptions dialog.
    /// </summary>
    public class ButtonOptionItem
    {
        public ButtonOptionItem(string title, string description)
        {
            Title = title;
            Description = description;
        }

        public string Title { get; }

        public string Description { get; }
    }
}
