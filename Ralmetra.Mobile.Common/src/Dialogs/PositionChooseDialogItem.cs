namespace Ralmetra.Mobile.Common.Dialogs
{
    /// <summary>
    /// One position offered by the position-choose dialog: its label, the chapter title and the
    /// position text.
    /// </summary>
    public class PositionChooseDialogItem
    {
        public PositionChooseDialogItem(string label, string chapterTitle, string position)
        {
            Label = label;
            ChapterTitle = chapterTitle;
            Position = position;
        }

        public string Label { get; }

        public string ChapterTitle { get; }

        public string Position { get; }
    }
}
