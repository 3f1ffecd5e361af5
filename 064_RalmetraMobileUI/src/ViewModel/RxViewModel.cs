using System;
using System.Linq.Expressions;
using Ralmetra.Mobile.UI.Model;
using ReactiveUI;

namespace Ralmetra.Mobile.UI.ViewModel;

/// <summary>
/// A view model the views bind to (activities, fragments, pages): ReactiveUI property changes.
/// </summary>
public interface IRxViewModel : IBaseModel
{
}

public abstract class RxViewModel : BaseModel, IRxViewModel
{
    /// <summary>
    /// Raises the change of the property the lambda names, e.g. RaisePropertyChanged(() => Items).
    /// </summary>
    protected void RaisePropertyChanged<T>(Expression<Func<T>> property) =>
        this.RaisePropertyChanged(((MemberExpression)property.Body).Member.Name);
}
