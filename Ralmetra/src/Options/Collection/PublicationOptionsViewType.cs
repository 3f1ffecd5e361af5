/*
 * Contracts for the collection options popup. ShelfOptionsViewType selects the main options,
 * publication selection or name editing. ICollectionOptionsViewModel exposes that view type, the
 * main options and publication chooser child models, close and appear-animation-end commands, and
 * an animation flag. The main options model streams publication-selection requests and invoked
 * options, and the chooser adds a close command to the list contracts.
 */
using System.ComponentModel;
using System.Reactive;
using System.Windows.Input;
using Ralmetra.ViewModels;
using Optional;
using Ralmetra.Mobile.Db.Publications.Models;
using Ralmetra.Shelf;

namespace Ralmetra.Options.Collection
{
    public enum ShelfOptionsViewType
    {
        Main,
        PublicationSelection,
        ChangingName,
    }

    public interface IMainCollectionOptionsViewModel
    {
        IObservable<Unit> SelectPublicationRequestStream { get; }
        
        IObservable<Unit> OptionInvokedStream { get; }
        
        bool IsAnimationEnabled { get;  }

        void Clear();
    }

    public interface ICollectionOptionsViewModel
    {
        IMainCollectionOptionsViewModel MainOptions { get; }

        ShelfOptionsViewType ViewType { get; }

        ICommand AppearAnimationEndCommand { get; }

        IPublicationChooseViewModel PublicationChoose { get; }

        ICommand CloseViewCommand { get; }

        bool IsAnimationEnabled { get; }
    }

    public interface IPublicationChooseViewModel : IPublicationListViewModel, ICommonListViewModel, INotifyPropertyChanged
    {
        public ICommand OnCloseCommand { get; }
    }
}
