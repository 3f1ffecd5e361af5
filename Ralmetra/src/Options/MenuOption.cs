using System.Windows.Input;
using Ralmetra.Controls.Effects;
using Prism.Mvvm;

namespace Ralmetra.Options
{
    /// <summary>
    /// One row of an options list: its kind, title, icon and command.
    /// </summary>
    public class MenuOption : BindableBase, IMenuOption
    {
        private bool _isLast;

        public MenuOption(MenuOptionKind kind, string title, string icon, ICommand command, UiId automationId, bool isTintEnabled = true)
        {
            Kind = kind;
            Title = title;
            Icon = icon;
            Command = command;
            AutomationId = automationId;
            IsTintEnabled = isTintEnabled;
        }

        public MenuOptionKind Kind { get; }

        public string Title { get; }

        public string Icon { get; }

        public ICommand Command { get; }

        public UiId AutomationId { get; }

        public bool IsTintEnabled { get; }

        public bool IsLast
        {
            get => _isLast;
            set => SetProperty(ref _isLast, value);
        }
    }
}
