using System.Windows.Input;
using Ralmetra.Controls.Effects;
using Prism.Mvvm;

namespace Ralmetra.Options.Publication.MainOptionsViews.SubMenu.Sharing;

/// <summary>
/// One share target of the sharing sub-menu: its kind, title, icon and command.
/// </summary>
public class ShareOption : BindableBase, IShareOption
{
    private bool _isLast;

    public ShareOption(ShareOptionKind kind, string title, string icon, ICommand command, UiId automationId)
    {
        Kind = kind;
        Title = title;
        Icon = icon;
        Command = command;
        AutomationId = automationId;
    }

    public ShareOptionKind Kind { get; }

    public string Title { get; }

    public string Icon { get; }

    public ICommand Command { get; }

    public UiId AutomationId { get; }

    /// <summary>
    /// The apps' own logos keep their colours.
    /// </summary>
    public bool IsTintEnabled => Kind is ShareOptionKind.Message or ShareOptionKind.CopyLink or ShareOptionKind.More;

    public bool IsLast
    {
        get => _isLast;
        set => SetProperty(ref _isLast, value);
    }
}
