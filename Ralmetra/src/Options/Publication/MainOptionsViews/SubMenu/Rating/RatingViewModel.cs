using System;
using System.Windows.Input;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Localization;
using Ralmetra.Publication;
using Ralmetra.Shelf.Publication;
using Prism.Commands;
using Prism.Mvvm;

namespace Ralmetra.Options.Publication.MainOptionsViews.SubMenu.Rating;

/// <summary>
/// The rating sub-menu: the stars start at the title's stored rating; saving stores a changed
/// rating (the rating service asks for its sync) and moves on to the next sub-menu.
/// </summary>
public class RatingViewModel : BindableBase, IRatingViewModel
{
    private readonly IPublicationModel _model;
    private readonly ISubMenuFlow _subMenuFlow;
    private readonly IPublicationRatingService _ratingService;
    private int _rating;

    public RatingViewModel(IContainer container, IPublicationModel model, ISubMenuFlow subMenuFlow)
    {
        if (container == null)
        {
            throw new ArgumentNullException(nameof(container));
        }

        _model = model ?? throw new ArgumentNullException(nameof(model));
        _subMenuFlow = subMenuFlow ?? throw new ArgumentNullException(nameof(subMenuFlow));
        _ratingService = container.Resolve<IPublicationRatingService>();
        _rating = StoredRating;
        _model.Publication.PropertyChanged += OnPublicationChanged;
        SaveCommand = new DelegateCommand(Save, () => CanBeSaved).ObservesProperty(() => Rating);
    }

    public PublicationSubMenuKind Kind => PublicationSubMenuKind.Rate;

    public ICommand SaveCommand { get; }

    public int Rating
    {
        get => _rating;
        set
        {
            if (SetProperty(ref _rating, value))
            {
                RaisePropertyChanged(nameof(RatingText));
                RaisePropertyChanged(nameof(CanBeSaved));
            }
        }
    }

    public string RatingText => Rating > 0 ? Rating.ToString() : StringResources.RateNow;

    public bool CanBeSaved => Rating > 0 && Rating != StoredRating;

    private int StoredRating => _model.Publication.Rating.ValueOr(0);

    private void Save()
    {
        _ratingService.UpdateRating(_model.Publication.LocalId, Rating);
        RaisePropertyChanged(nameof(CanBeSaved));
        _subMenuFlow.NextSubMenu(Kind);
    }

    /// <summary>
    /// A rating stored meanwhile (a sync) changes whether the stars can be saved.
    /// </summary>
    private void OnPublicationChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        RaisePropertyChanged(nameof(CanBeSaved));
    }

    /// <summary>
    /// Shown again, the stars start at the stored rating; left unsaved, they go back to it.
    /// </summary>
    public void OnAppear() => Rating = StoredRating;

    public void OnDisappear() => Rating = StoredRating;

    public void Dispose() => _model.Publication.PropertyChanged -= OnPublicationChanged;
}
