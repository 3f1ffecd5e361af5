using Ralmetra.Events.Viewer;
using Ralmetra.Mobile.IoC;

namespace Ralmetra.Handlers.Viewer
{
    /// <summary>
    /// A pinch inwards: the text shrinks one step, unless it is at its smallest size.
    /// </summary>
    public class DecreaseFontSizeHandler : FontSizeHandler<ViewerEvents.DecreaseFontSize>
    {
        public DecreaseFontSizeHandler(IContainer container)
            : base(container)
        {
        }

        protected override void Handle(ViewerEvents.DecreaseFontSize @event) =>
            Step(reader => reader.CanDecreaseFontSize, reader => reader.DecreaseFontSize());
    }
}
