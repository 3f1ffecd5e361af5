/*
 * One menu row with a title, icon, command, automation id and tint flag; IsLast is its only
 * settable member.
 */
using System.Windows.Input;
using Ralmetra.Controls.Effects;

namespace Ralmetra.Options
{
    public interface IMenuOptionViewModel
    {
        string Title { get; }

        string Icon { get; }

        ICommand Command { get; }

        bool IsLast { get; set; }

        UiId AutomationId { get; }

        bool IsTintEnabled { get; }
    }
}
