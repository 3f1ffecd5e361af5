using System.Linq.Expressions;
using ReactiveUI;

namespace Ralmetra.Mobile.UI.Model
{
    /// <summary>A model the UI binds to: it raises property changes through ReactiveUI, and its errors.</summary>
    public interface IBaseModel : IReactiveObject, IHandleObservableErrors
    {
    }

    public class BaseModel : ReactiveObject, IBaseModel
    {
        /// <summary>
        /// Raises the change of the property the lambda names, e.g. RaisePropertyChanged(() => Items).
        /// </summary>
        protected void RaisePropertyChanged<T>(Expression<Func<T>> property) =>
            this.RaisePropertyChanged(((MemberExpression)property.Body).Member.Name);
    }
}
