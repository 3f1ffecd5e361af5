using System;
using System.Windows.Input;
using Ralmetra.Mobile.IoC;
using Ralmetra.Navigation;
using Ralmetra.Shelf.Collection;
using Prism.Commands;

namespace Ralmetra.Options.Collection;

/// <summary>
/// Picking a collection's titles from its options: every title on the shelf, those in the
/// collection selected, a tap puts one in or takes it out (the collection details in their
/// Select mode); closing closes the options sheet.
/// </summary>
public class PublicationChooseViewModel : CollectionDetailsViewModel, IPublicationChooseViewModel
{
    public PublicationChooseViewModel(IContainer container, Guid collectionId) : base(container)
    {
        SelectPublications(collectionId);
        OnCloseCommand = new DelegateCommand(() =>
            container.Resolve<IAppNavigationService>().ClosePopup(Constants.Views.CollectionOptionsView).Subscribe());
    }

    public ICommand OnCloseCommand { get; }
}
