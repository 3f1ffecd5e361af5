using ReactiveUI;

namespace Ralmetra.Mobile.UI.Model
{
    /// <summary>A model the UI binds to: it raises property changes through ReactiveUI.</summary>
    public interface IBaseModel : IReactiveObject
    {
    }

    public class BaseModel : ReactiveObject, IBaseModel
    {
    }
}
