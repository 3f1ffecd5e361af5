/*
 * Test window that attaches itself to a new TestApp when its page is set while it has no parent.
 */
using System.Runtime.CompilerServices;
using Ralmetra.Navigation;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using OptionExtensions = Optional.OptionExtensions;

namespace Ralmetra.Tests.Navigation;

public class TestWindow : RalmetraWindow
{
    public TestWindow() : base("RalmetraMainWindow")
    {
    }

    public TestWindow(Page page) : base(page)
    {
    }

    protected override void OnPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        base.OnPropertyChanged(propertyName);
        // Any other property, or a window that already has a parent, returns here after the base
        // handling.
        if (propertyName != PageProperty.PropertyName || OptionExtensions.SomeNotNull(Parent).HasValue)
        {
            return;
        }

        ((IApplication)new TestApp(this)).CreateWindow(null);
    }
}
