/*
 * Sub-menu kinds are Main, Rate, Review and Share. Every sub-menu view model reports its kind, is
 * disposable and implements the parallax screen contracts.
 */
using System.ComponentModel;
using Ralmetra.Controls;

namespace Ralmetra.Options.Publication.MainOptionsViews.SubMenu;

public enum PublicationSubMenuKind
{
    Main,
    Rate,
    Review,
    Share
}

public interface IPublicationSubMenuViewModel : IDisposable, IParallaxScreen, IParallaxResponsiveScreen, INotifyPropertyChanged
{
    PublicationSubMenuKind Kind { get; }
}
