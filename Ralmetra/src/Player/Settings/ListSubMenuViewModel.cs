using Ralmetra.Controls;

namespace Ralmetra.Player.Settings
{
    /// <summary>
    /// A titled list of setting values (playback speed, jump intervals), the current one selected.
    /// </summary>
    public class ListSubMenuViewModel : IListSubMenuViewModel
    {
        public ListSubMenuViewModel(AudioSubMenuKind kind, string title, IEnumerable<ISelectableItem> possibleValues)
        {
            Kind = kind;
            Title = title;
            PossibleValues = possibleValues.ToList();
        }

        public AudioSubMenuKind Kind { get; }

        public string Title { get; }

        public IEnumerable<ISelectableItem> PossibleValues { get; }
    }
}
