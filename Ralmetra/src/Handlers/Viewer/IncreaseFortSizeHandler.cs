using Ralmetra.Events.Viewer;
using Ralmetra.Mobile.IoC;

namespace Ralmetra.Handlers.Viewer
{
    /// <summary>
    /// A pinch outwards: the text grows one step, unless it is at its largest size.
    /// </summary>
    public class IncreaseFortSizeHandler : FontSizeHandler<ViewerEvents.IncreaseFontSize>
    {
        public IncreaseFortSizeHandler(IContainer container)
            : base(container)
        {
        }

        protected override void Handle(ViewerEvents.IncreaseFontSize @event) =>
            Step(reader => reader.CanIncreaseFontSize, reader => reader.IncreaseFontSize());
    }
}
